/*
 * Writes each reported error text as one line to the console.
 */
using System;
namespace Tormeno.UDDB
{
    class ErrStream : ErrorStream
    {
        public void error(string text)
        {
            Console.WriteLine(text);
        }
    }
}
