using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tormeno.Net.Driver.CFG;

namespace DmsServer.Stores
{
    /// <summary>
    /// The CFG repository's archive as a text file: one record string a line (line breaks inside a
    /// record are escaped). A missing file is an empty archive; save replaces the file whole.
    /// </summary>
    public class FileRepoStore : iRepoStore
    {
        public FileRepoStore(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public IEnumerable<string> load()
        {
            if (!File.Exists(Path))
                return Enumerable.Empty<string>();
            return File.ReadAllLines(Path, Encoding.UTF8).Where(l => l.Length != 0).Select(unescape).ToList();
        }

        public void save(IEnumerable<string> records)
        {
            var tmp = Path + ".tmp";
            File.WriteAllLines(tmp, records.Select(escape).ToList(), Encoding.UTF8);
            File.Move(tmp, Path, true);
        }

        private static string escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string unescape(string s)
        {
            var b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    b.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    b.Append(c);
                }
            }
            return b.ToString();
        }
    }
}
