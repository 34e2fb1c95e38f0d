/*
 * Scope helpers that open an object or array when called and close it when the returned
 * IDisposable is disposed. For example, using (w.pushObject("a")) { w.pushInteger("x", 1); }
 * writes "a":{"x":1}, and the close still runs if an exception occurs.
 */
using System;

namespace Tormeno.Net.Libs.JSON
{
    public static class JsonWriterStuff
    {
        private struct AutoObject : IDisposable
        {
            public AutoObject(iJsonWriter writer, string name)
            {
                Writer = writer;
                writer.openObject(name);
            }
            public iJsonWriter Writer { get; private set; }
            public void Dispose()
            {
                // The null-conditional call lets a default struct, whose Writer is null, dispose
                // without writing anything.
                Writer?.closeObject();
            }
        }
        private struct AutoArray : IDisposable
        {
            public AutoArray(iJsonWriter writer, string name)
            {
                Writer = writer;
                writer.openArray(name);
            }
            public iJsonWriter Writer { get; private set; }
            public void Dispose()
            {
                Writer?.closeArray();
            }
        }

        public static IDisposable pushObject(this iJsonWriter w, string name)
        {
            return new AutoObject(w, name);
        }
        public static IDisposable pushArray(this iJsonWriter w, string name)
        {
            return new AutoArray(w, name);
        }
    }

}
