/*
 * Collects exceptions so that several failures can be raised together: addException appends,
 * defferedThrow raises one AggregateException holding all the entries, and clear resets the log.
 * The generic variant limits entries to one exception type. copyFrom merges one log into another,
 * and makeAdapter wraps a log of a base type so that code expecting a narrower type can write into
 * it.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net
{
    public class ExceptionLog : iExceptionLog<Exception>
    {
        private List<Exception> list = new List<Exception>();

        public bool Empty => list.Count == 0;

        public IEnumerable<Exception> Exceptions => list;

        public void addException(Exception e)
        {
            if(e == null)
            {
                throw new ArgumentNullException("e");
            }
            
            list.Add(e);
        }

        public void clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Does nothing when the log is empty; the list is not cleared by throwing, so a later call
        /// throws again with the same entries unless clear runs first.
        /// </summary>
        public void defferedThrow()
        {
            if(Empty)
            {
                return;
            }

            throw new AggregateException(list);
        }
    }

    public class ExceptionLog<T> : iExceptionLog<T> where T:Exception
    {
        private List<T> list = new List<T>();

        public bool Empty => list.Count == 0;

        public IEnumerable<T> Exceptions => list;

        public void addException(T e)
        {
            if(e == null)
            {
                throw new ArgumentNullException("e");
            }

            list.Add(e);
        }

        public void clear()
        {
            list.Clear();
        }

        public void defferedThrow()
        {
            if (Empty)
            {
                return;
            }

            throw new AggregateException(list);
        }
    }


    public static class ExceptionLogExtension
    {
        /// <summary>
        /// Q must derive from T, so each source entry fits self; entries are appended in source
        /// order after any already held.
        /// </summary>
        public static void copyFrom<T, Q>(this iExceptionLog<T> self, iExceptionLog<Q> src) where T:Exception where Q:T
        {
            if(src.Empty)
            {
                return;
            }

            foreach(var e in src.Exceptions)
            {
                self.addException(e);
            }
        }

        public static iExceptionLog<TOut> makeAdapter<TIn, TOut>(this iExceptionLog<TIn> self) where TIn : Exception where TOut:TIn
        {
            return new LoggerAdapter<TIn, TOut>(self);
        }

        /// <summary>
        /// Writes go straight to the wrapped log; reading Exceptions casts each stored entry with
        /// 'as', so a stored TIn that is not a TOut comes back as null.
        /// </summary>
        class LoggerAdapter<TIn, TOut> : iExceptionLog<TOut> where TIn : Exception where TOut:TIn
        {
            private iExceptionLog<TIn> host;

            public LoggerAdapter(iExceptionLog<TIn> _host)
            {
                host = _host;
            }

            public void addException(TOut e)
            {
                host.addException(e);
            }

            public bool Empty=> host.Empty;          

            public void defferedThrow()
            {
                host.defferedThrow();
            }

            public IEnumerable<TOut> Exceptions
            {
                get
                {
                    foreach(var e in host.Exceptions)
                    {
                        yield return e as TOut;
                    }
                }
            }
        }
    }
}
