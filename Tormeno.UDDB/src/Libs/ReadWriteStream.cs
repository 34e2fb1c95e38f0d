/*
 * Builds and walks an XML document through two separate cursors. The write cursor starts at the
 * document node: write_open_node appends a child element and steps into it, write_attr and
 * write_cdata fill in the current element, and write_close_node steps back up, so opens and closes
 * must pair. The read cursor also starts at the document node and is moved by read_open_node,
 * read_next_node and read_close_node, while the other read_* methods inspect whichever node it is
 * on. write2file serialises the whole document.
 */
using System;
using System.Linq;
using System.Xml;

namespace Tormeno.UDDB.Libs
{
    public interface ReadStream
    {
        XmlNode read_node();
        string  read_getPosition();
    }
    public interface WriteStream
    {
        void write_open_node(string name);
        void write_close_node();
        void write_attr(string key, string value);
        void write_cdata(string value);
    }



    public class XmlStream : WriteStream, ReadStream
    {
        private XmlDocument xml;
        /// <summary>
        /// Read cursor; once it climbs above the document node it becomes null, and calls that use
        /// it without a null check then throw.
        /// </summary>
        private XmlNode rnode;
        private XmlNode wnode;

        public XmlStream()
        {
            xml   = new XmlDocument();
            rnode = xml;
            wnode = xml;
        }
        public XmlNode getReadXmlNode()
        {
            return rnode;
        }
        public void write_cdata(string value)
        {
            wnode.AppendChild(xml.CreateCDataSection(value));
        }
        /// <summary>
        /// Takes the value of the first CDATA child of the read node and ignores text and element
        /// children; value stays String.Empty when there is none.
        /// </summary>
        public void read_cdata(out string value)
        {
            value = String.Empty;
            for (var n = rnode.FirstChild; n != null; n = n.NextSibling)
            {
                if (n.NodeType == XmlNodeType.CDATA)
                {
                    value = n.Value;
                    return;
                }
            }
        }
        
        public void write_open_node(string name)
        {
            // AppendChild returns the new element, so later writes go inside it until
            // write_close_node.
            wnode = wnode.AppendChild(xml.CreateElement(name));
        }
        public void write_close_node()
        {
            wnode = wnode.ParentNode;
        }
        public void write_attr(string key, string value)
        {
            XmlAttribute attr = xml.CreateAttribute(key);
            attr.Value        = value;
            wnode.Attributes.Append(attr);
        }

        /// <summary>
        /// Descends to the first child of the read node and returns its name; with no child it
        /// returns null and leaves the cursor unchanged. Text and CDATA children count too, named
        /// "#text" and "#cdata-section".
        /// </summary>
        public string read_open_node()
        {
            XmlNode tmp = rnode.FirstChild;
            if (tmp == null)
            {
                return null;
            }
            rnode = tmp;

            return rnode.Name;
        }
        public string read_next_node()
        {
            XmlNode tmp = rnode.NextSibling;
            if (tmp == null)
            {
                return null;
            }
            rnode = tmp;

            return rnode.Name;
        }
        public void read_close_node()
        {
            rnode = rnode.ParentNode;
        }
        /// <summary>
        /// A missing attribute returns false and leaves value untouched, so a caller can preset a
        /// default in value.
        /// </summary>
        public bool read_attr(string key, ref string value)
        {
            XmlNode tmp = rnode.Attributes[key];
            if (tmp == null)
            {
                return false;
            }

            value = tmp.Value;
            return true;
        }

        public string read_node_name()
        {
            return rnode.Name;
        }
        /// <summary>
        /// Climbs from the read node and prepends each node's name attribute, or its element name
        /// when there is none, until it reaches a "file" element. For file name="a.x" &gt; struct
        /// name="S" &gt; field, the result is "a.x: S.field".
        /// </summary>
        public string read_getPosition()
        {
            string name = String.Empty;
            for (var n = rnode; n != null && n.Attributes != null; n = n.ParentNode)
            {
                if (n.Name == "file")
                {
                    name = n.Attributes["name"].Value + ": " + (name.Length > 0 ? name.Substring(1) : name);
                    break;
                }

                var nn = n.Attributes["name"];
                if (nn == null)
                {
                    name = "." + n.Name + name;
                }
                else
                {
                    name = "." + nn.Value + name;
                }

            }
            return name;
        }
        /// <summary>
        /// Gives -1 when there is no src_line attribute and 0 when it holds no integer.
        /// </summary>
        public int read_getLineNumber()
        {
            if (rnode == null || rnode.Attributes == null)
            {
                return -1;
            }

            var src_attr = rnode.Attributes["src_line"];
            if (src_attr == null)
            {
                return -1;
            }
            string s = src_attr.Value;
            if (s == null)
            {
                return -1;
            }

            if (int.TryParse(s, out int ret))
            {
                return ret;
            }

            return 0;
        }

        public XmlNode read_node()
        {
            return rnode;
        }

        public void write2file(string file_name)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent            = true;
            settings.IndentChars       = "\t";
            // With CloseOutput set, w.Close also releases the file.
            settings.CloseOutput       = true;

            XmlWriter w = XmlWriter.Create(file_name, settings);
            xml.WriteTo(w);
            w.Flush();
            w.Close();
        }
    }
    public class XStreamLoadException : Exception
    {
        public XStreamLoadException(string msg) : base(msg) { }
    }
}
