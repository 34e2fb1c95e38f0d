#if !WINFORMS
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Tormeno.Net
{
    /// <summary>
    /// Reads the string entries (data name / value) of a .resx file, as System.Resources'
    /// ResXResourceReader does in the Windows Forms build.
    /// </summary>
    public class ResXResourceReader : IEnumerable, IDisposable
    {
        readonly List<DictionaryEntry> entries = new List<DictionaryEntry>();

        public ResXResourceReader(string file_name)
        {
            using (var s = File.OpenRead(file_name)) load(s);
        }

        public ResXResourceReader(Stream s)
        {
            load(s);
        }

        void load(Stream s)
        {
            var doc = XDocument.Load(s);
            foreach (var d in doc.Root.Elements("data"))
            {
                var name = (string)d.Attribute("name");
                if (name == null) continue;
                entries.Add(new DictionaryEntry(name, (string)d.Element("value")));
            }
        }

        public IEnumerator GetEnumerator() { return entries.GetEnumerator(); }

        public void Dispose() { }
    }

    /// <summary>
    /// Writes string entries as a .resx file (the standard header and one data element each),
    /// as System.Resources' ResXResourceWriter does in the Windows Forms build.
    /// </summary>
    public class ResXResourceWriter : IDisposable
    {
        readonly string file_name;
        readonly Stream stream;
        readonly XElement root;

        public ResXResourceWriter(string file_name) : this()
        {
            this.file_name = file_name;
        }

        public ResXResourceWriter(Stream s) : this()
        {
            stream = s;
        }

        ResXResourceWriter()
        {
            root = new XElement("root",
                header("resmimetype", "text/microsoft-resx"),
                header("version", "2.0"),
                header("reader", "System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"),
                header("writer", "System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
        }

        static XElement header(string name, string value)
        {
            return new XElement("resheader", new XAttribute("name", name), new XElement("value", value));
        }

        public void AddResource(string name, string value)
        {
            root.Add(new XElement("data", new XAttribute("name", name),
                new XAttribute(XNamespace.Xml + "space", "preserve"), new XElement("value", value)));
        }

        public void Dispose()
        {
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), root);
            if (file_name != null) doc.Save(file_name);
            else { doc.Save(stream); stream.Dispose(); }
        }
    }
}
#endif
