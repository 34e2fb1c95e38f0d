/*
 * Keeps one process-wide analyzer collector behind a static property. Until a collector is
 * registered, or after null is registered, the property returns a private collector whose methods
 * all do nothing. Code that reports findings can therefore call through it without checking
 * whether a real collector is listening.
 */
using System;

namespace Tormeno.UDDB
{
    public class Analyzer
    {
        private static iAnalyzerCollector collector = null;
        /// <summary>
        /// Shared do-nothing instance that Collector returns whenever the registered field is null.
        /// </summary>
        static DummyCollector dummy = new DummyCollector();

        public static iAnalyzerCollector Collector
        {
            get
            {
                if (collector != null) return collector;
                else return dummy;
            }
        }

        /// <summary>
        /// Overwrites any earlier registration. Passing null brings back the do-nothing collector.
        /// </summary>
        public static void registerCollector(iAnalyzerCollector cc)
        {
            collector = cc;
        }

        private class DummyCollector : iAnalyzerCollector
        {
            public void assignDefault(Object obj, eAnalyzedParam param)
            {}

            public void autoAssignElementID(Object e)
            {}

            public void collectLang(System.Xml.XmlNode n, string lang, eAnalyzedParam param)
            {}

            public void openDevice(Device d)
            {}

            public void openInterface(Interface ifc)
            {}

            public void titleAndDescEqual(Object obj)
            {}

            public void start()
            { }

            public void stop()
            { }   

            public void openCompoundType(Type t)
            { }

            public void closeCompoundType()
            { }

            public void closeInterface()
            { }

            public void closeDevice()
            { }
        }
       
    }
}
