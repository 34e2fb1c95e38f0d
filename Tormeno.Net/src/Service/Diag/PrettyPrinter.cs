using System;
using System.IO;

namespace Tormeno.Net.Service.Diag
{
    /// <summary>
    /// Writes nested blocks of text lines: begin opens a block under a header, write adds a line,
    /// end closes the block; lines are indented by a tab per open block.
    /// </summary>
    public class PrettyPrinter
    {
        private readonly TextWriter dst;
        private int level;

        public PrettyPrinter(TextWriter dst)
        {
            this.dst = dst;
        }

        /// <summary>
        /// With new_line the header stands on a line of its own; otherwise the block's lines
        /// follow it on the same line, separated by spaces, until end.
        /// </summary>
        public PrettyPrinter begin(string header, bool new_line)
        {
            indent();
            dst.Write(header);
            if (new_line) dst.WriteLine();
            else dst.Write(' ');
            inline = !new_line;
            level++;
            return this;
        }

        public PrettyPrinter write(string text)
        {
            if (inline)
            {
                dst.Write(text);
                dst.Write(' ');
                return this;
            }
            indent();
            dst.WriteLine(text);
            return this;
        }

        public PrettyPrinter end(string footer)
        {
            if (level > 0) level--;
            if (inline)
            {
                inline = false;
                if (footer != null) dst.Write(footer);
                dst.WriteLine();
                return this;
            }
            if (footer != null)
            {
                indent();
                dst.WriteLine(footer);
            }
            return this;
        }

        private bool inline;

        private void indent()
        {
            for (int i = 0; i < level; i++) dst.Write('\t');
        }
    }
}
