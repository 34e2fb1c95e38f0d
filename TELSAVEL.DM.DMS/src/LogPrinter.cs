/*
 * Collects pieces of text into one pending line and hands it to the log node only when writeLine
 * ends the line. The line is indented four spaces per open begin block, so begin and end calls
 * must pair up for the indent to return to zero.
 */
using System;
using System.Text;
using Tormeno.Net;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

namespace TELSAVEL.DM.DMS
{
    /// <summary>
    /// An iPrinter that writes each finished line to a log node with one log type; begin/end
    /// blocks indent the lines between them.
    /// </summary>
    public class LogPrinter : iPrinter
    {
        private readonly StringBuilder line = new StringBuilder();
        private int depth;

        public LogPrinter(iLogNode dst, eLogType type)
        {
            Log = dst;
            Type = type;
        }

        public iLogNode Log { get; }

        public eLogType Type { get; }

        public iPrinter write(string s)
        {
            line.Append(s);
            return this;
        }

        public iPrinter writeLine(string s)
        {
            line.Append(s);
            // Example: at depth 2, "x" is logged as eight spaces followed by "x". With no log
            // node, the pending line is still cleared.
            Log?.write(null, Type, new string(' ', 4 * depth) + line);
            line.Clear();
            return this;
        }

        public iPrinter begin(string s, bool new_line = true)
        {
            if (new_line)
                writeLine(s);
            else
                write(s);
            depth++;
            return this;
        }

        public iPrinter end(string s = null)
        {
            // Depth stops at zero, so an extra end leaves the indent unchanged.
            if (depth > 0)
                depth--;
            if (s != null)
                writeLine(s);
            return this;
        }
    }
}
