/*
 * Writes a device's diagnostic description as text made of macro calls. Each channel gets a
 * DIAG_CHANNEL_BEGIN/END block inside a DIAG_DEVICE_BEGIN/END pair, with one DIAG_CAUSE_* line per
 * cause in the block. generate walks from the device to its channels and on to their causes, in
 * the order the Channels.Values and Causes collections yield them. The private Printer tracks the
 * indentation level: each begin raises it for the nested lines, and each end restores it.
 */
namespace Tormeno.Net.Service.Diag {
    using System.IO;
    using System.Linq;
    using Desc;
    using Model;

    public class CodeGenerator {
        private class Printer {
            public Printer(TextWriter dst)
            {
                this.dst   = dst;
                tabs      = 0;
                new_line  = true;
            }

            /// <summary>
            /// Tabs are written only at the first write of a line. A change to tabs in the middle
            /// of a line therefore affects only the next line.
            /// </summary>
            public Printer write(string s)
            {
                if (new_line) {
                    print_tabs();
                    new_line = false;
                }

                dst.Write(s);
                return this;
            }

            /// <summary>
            /// The tabs are printed if this call starts the line, and new_line is then set so the
            /// next write indents again.
            /// </summary>
            public Printer writeLine(string s)
            {
                if (new_line) {
                    print_tabs();
                }

                new_line = true;
                dst.WriteLine(s);

                return this;
            }

            /// <summary>
            /// The begin text is printed at the current level, and tabs is raised only afterwards,
            /// so only the following lines go one step deeper. With new_line false, the caller must
            /// finish the line with its own write/writeLine chain, as generate and printGroup do.
            /// </summary>
            public Printer begin(string s, bool new_line = true)
            {
                if (new_line) writeLine(s);
                else
                    write(s);

                tabs++;

                return this;
            }

            public Printer end(string s)
            {
                // The level is lowered before writing, so the END line lines up with its matching
                // BEGIN line.
                tabs--;
                writeLine(s);
                return this;
            }

            private void print_tabs()
            {
                for (int i = 0; i < tabs; i++) {
                    dst.Write("\t");
                }
            }

            private TextWriter dst;
            private int        tabs;
            private bool       new_line;
        }

        public static void generate(TextWriter dst, Model.Device dev)
        {
            Printer prn = new Printer(dst);

            // The device name is written between the parentheses, and writeLine closes the opening
            // line before the channels are nested under it.
            prn.begin($"DIAG_DEVICE_BEGIN(", false)
               .write(dev.Name)
               .writeLine($")");

            foreach (var c in dev.Channels.Values)
                printGroup(prn, c);

            prn.end("DIAG_DEVICE_END");
        }

        private static void printGroup(Printer prn, Channel ch)
        {
            // The channel line carries the name, the ID and the number of causes. The number comes
            // from enumerating Causes with Count(), and is then followed by the cause lines
            // themselves.
            prn.begin($"DIAG_CHANNEL_BEGIN(", false)
               .write(ch.Name)
               .write(", ")
               .write(ch.ID.ToString())
               .write(", ")
               .write(ch.Causes.Count().ToString())
               .writeLine(")");

            foreach (var c in ch.Causes)
                printCause(prn, c);

            prn.end("DIAG_CHANNEL_END");
        }

        private static void printCause(Printer prn, Cause c)
        {
            // A cause with no argument type prints only its name and ID. Every other branch also
            // prints the default attribute value and the argument type name.
            if (c.ArgType == null) {
                prn.write("DIAG_CAUSE_0(")
                   .write(c.Name)
                   .write(", ")
                   .write(c.ID.ToString())
                   .writeLine(")");
                return;
            }

            // Enum and bitfield causes add a fifth field: the name of the type they are stored in.
            if (c.ArgType.MetaType == eMetaType.Enum) {
                prn.write("DIAG_CAUSE_E(")
                   .write(c.Name)
                   .write(", ")
                   .write(c.ID.ToString())
                   .write(", ")
                   .write(c.DefaultAttrValue.ToString())
                   .write(", ")
                   .write(c.ArgType.Name)
                   .write(", ")
                   .write((c.ArgType as EnumType).UnderlayingType.Name)
                   .writeLine(")");
                return;
            }

            if (c.ArgType.MetaType == eMetaType.Bitfield) {
                prn.write("DIAG_CAUSE_B(")
                   .write(c.Name)
                   .write(", ")
                   .write(c.ID.ToString())
                   .write(", ")
                   .write(c.DefaultAttrValue.ToString())
                   .write(", ")
                   .write(c.ArgType.Name)
                   .write(", ")
                   .write((c.ArgType as BitfieldType).UnderlayingType.Name)
                   .writeLine(")");
                return;
            }

            if (c.ArgType.MetaType == eMetaType.Real) {
                // A real type has no underlying type name, so its byte size is turned into one
                // instead.
                int size = (c.ArgType as RealType).Size;

                prn.write("DIAG_CAUSE_E(")
                   .write(c.Name)
                   .write(", ")
                   .write(c.ID.ToString())
                   .write(", ")
                   .write(c.DefaultAttrValue.ToString())
                   .write(", ")
                   .write(c.ArgType.Name)
                   .write(", ");

                // The size picks the smallest of u8/u16/u32/u64 that holds it. For example, size 3
                // gives u32 and size 6 gives u64. This branch uses the same DIAG_CAUSE_E macro as
                // enums.
                if (size == 1) prn.write("u8");
                else if (size == 2) prn.write("u16");
                else if (size <= 4) prn.write("u32");
                else if (size <= 8) prn.write("u64");

                prn.writeLine(")");
                return;
            }


            // Any other meta type falls through to the generic one-argument form, which has no
            // storage type field.
            prn.write("DIAG_CAUSE_1(")
               .write(c.Name)
               .write(", ")
               .write(c.ID.ToString())
               .write(", ")
               .write(c.DefaultAttrValue.ToString())
               .write(", ")
               .write(c.ArgType.Name)
               .writeLine(")");
        }
    }
}
