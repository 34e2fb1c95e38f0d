/*
 * Collects exceptions of type T, lists them, reports whether it is Empty, and has a defferedThrow
 * method.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net
{
    public interface iExceptionLog<T> where T : Exception
    {
        void addException(T e);
        IEnumerable<T> Exceptions { get; }
        bool Empty { get; }
        void defferedThrow();
    }
}
