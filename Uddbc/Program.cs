using System.Text;
using Tormeno.UDDB;

namespace Uddbc
{
    /// <summary>
    /// The UDDB compiler (uddbc): one action per run over 029's Compiler, e.g.
    /// Uddbc /c /s:sources /b:out /l:ru compiles the .ifc/.dev tree into out/ru.uddb.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The sources are cp1251 text (IfcParser, BinaryStream).
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return run(args);
        }

        /// <summary>
        /// Parses the switches and runs the chosen action; 0 when it succeeds.
        /// </summary>
        public static int run(string[] args, ErrorStream logger = null)
        {
            var compiler = new Compiler(logger);
            var a = new Compiler.Args();
            compiler.args_parser(a, args);

            bool ok;
            switch (a.action)
            {
                case Compiler.eAction.Compile:
                    ok = compiler.compile(a.source_path, a.binary_path, a.lang_list, a.include_list, a.exclude_list);
                    break;
                case Compiler.eAction.Validate:
                    ok = compiler.verification(a.binary_path, a.lang_list);
                    break;
                case Compiler.eAction.Info:
                    ok = compiler.info(a.binary_path, a.lang_list);
                    break;
                case Compiler.eAction.Dump:
                    ok = compiler.dump(a.source_path, a.lang_list, a.binary_path, a.inner_path_list);
                    break;
                default:
                    compiler.print_help();
                    ok = a.action == Compiler.eAction.Help;
                    break;
            }
            return ok ? 0 : 1;
        }
    }
}
