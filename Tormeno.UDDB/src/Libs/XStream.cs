using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Tormeno.UDDB.Libs
{
    /// <summary>
    /// One node of the .uddb image tree: a name, an integer tag, its own data stream, and the
    /// first child / next sibling / parent links.
    /// </summary>
    public interface IXNode
    {
        string Name { get; }
        int Tag { get; set; }
        Stream Data { get; }
        IXNode Child { get; }
        IXNode Next { get; }
        IXNode Parent { get; }
    }

    /// <summary>
    /// Tree node used by XWriteStream and XReadStream.
    /// </summary>
    internal class XNode : IXNode
    {
        private XNode last_child;

        public XNode(string name, int tag, XNode parent)
        {
            Name = name ?? string.Empty;
            Tag = tag;
            Parent = parent;
            Data = new MemoryStream();
        }

        public string Name { get; private set; }
        public int Tag { get; set; }
        public Stream Data { get; internal set; }
        public IXNode Child { get { return FirstChild; } }
        public IXNode Next { get { return NextNode; } }
        public IXNode Parent { get; private set; }

        internal XNode FirstChild;
        internal XNode NextNode;

        internal void append(XNode child)
        {
            if (last_child == null) FirstChild = child;
            else last_child.NextNode = child;
            last_child = child;
        }

        public override string ToString()
        {
            return Name + ":" + Tag;
        }
    }

    /// <summary>
    /// Builds a node tree: open adds a child to the current node and enters it, close returns to
    /// the parent; save writes a finished tree out.
    /// Image layout of a node: signature (root only), name (string), tag (int), data length (int),
    /// data bytes, child count (int), then the children, each in the same layout.
    /// </summary>
    public class XWriteStream
    {
        internal const uint Signature = 0x54535858; // "XXST"

        public XWriteStream()
        {
            Node = null;
        }

        /// <summary>
        /// Node being written; null before the first open and after the last close.
        /// </summary>
        public IXNode Node { get; private set; }

        public IXNode open(string name, int tag = 0, object context = null)
        {
            XNode parent = (XNode)Node;
            XNode n = new XNode(name, tag, parent);
            if (parent != null) parent.append(n);
            Node = n;
            return n;
        }

        public IXNode open(int tag)
        {
            return open(string.Empty, tag);
        }

        public void close()
        {
            if (Node == null)
                throw new InvalidOperationException("XWriteStream: close without open");
            Node = Node.Parent;
        }

        public void save(Stream dest, IXNode root)
        {
            StreamStuff.push(dest, Signature);
            write(dest, (XNode)root);
            dest.Flush();
        }

        private static void write(Stream dest, XNode n)
        {
            StreamStuff.push(dest, n.Name);
            StreamStuff.push(dest, n.Tag);
            MemoryStream data = (MemoryStream)n.Data;
            StreamStuff.push(dest, (int)data.Length);
            dest.Write(data.GetBuffer(), 0, (int)data.Length);
            int count = 0;
            for (XNode c = n.FirstChild; c != null; c = c.NextNode) count++;
            StreamStuff.push(dest, count);
            for (XNode c = n.FirstChild; c != null; c = c.NextNode) write(dest, c);
        }
    }

    /// <summary>
    /// Reads a node tree written by XWriteStream and walks it. The indexer finds a node by name
    /// among the current node and its next siblings; open finds a child of the current node and
    /// enters it (the current node becomes null when there is none, and undo returns to where
    /// open started); close returns to the parent.
    /// </summary>
    public class XReadStream
    {
        private Stack<IXNode> undo_stack = new Stack<IXNode>();

        public IXNode Node { get; set; }

        /// <summary>
        /// Stream the tree was loaded from.
        /// </summary>
        public Stream SourceStream { get; private set; }

        public IXNode this[string name]
        {
            get
            {
                for (IXNode n = Node; n != null; n = n.Next)
                    if (n.Name == name) return n;
                return null;
            }
        }

        public IXNode open(string name)
        {
            undo_stack.Push(Node);
            IXNode found = null;
            if (Node != null)
            {
                for (IXNode n = Node.Child; n != null; n = n.Next)
                {
                    if (n.Name == name)
                    {
                        found = n;
                        break;
                    }
                }
            }
            Node = found;
            return found;
        }

        public void undo()
        {
            if (undo_stack.Count != 0) Node = undo_stack.Pop();
        }

        public void close()
        {
            if (Node != null) Node = Node.Parent;
        }

        public void load(Stream src)
        {
            SourceStream = src;
            undo_stack.Clear();
            uint sign;
            if (!tryPopUInt(src, out sign) || sign != XWriteStream.Signature)
                throw new XStreamLoadException("Неизвестный формат потока");
            Node = read(src, null);
        }

        private static bool tryPopUInt(Stream src, out uint value)
        {
            value = 0;
            byte[] b = new byte[4];
            if (StreamStuff.read_exact(src, b, 4) != 4) return false;
            value = BitConverter.ToUInt32(b, 0);
            return true;
        }

        private static XNode read(Stream src, XNode parent)
        {
            string name;
            if (!StreamStuff.try_pop_string(src, out name) || name == null)
                throw new XStreamLoadException("Ошибка в имени узла");
            int tag = StreamStuff.pop_int(src);
            int len = StreamStuff.pop_int(src);
            if (len < 0)
                throw new XStreamLoadException("Ошибка в длине данных узла " + name);
            byte[] data = new byte[len];
            if (StreamStuff.read_exact(src, data, len) != len)
                throw new XStreamLoadException("Неожиданный конец потока в узле " + name);
            XNode n = new XNode(name, tag, parent);
            n.Data = new MemoryStream(data, false);
            int count = StreamStuff.pop_int(src);
            if (count < 0)
                throw new XStreamLoadException("Ошибка в числе дочерних узлов " + name);
            for (int i = 0; i < count; i++)
                n.append(read(src, n));
            return n;
        }
    }

    /// <summary>
    /// Little-endian push/pop of plain values on a Stream (the data of an image node). Strings are
    /// an int byte count (-1 for null) and UTF-8 bytes.
    /// </summary>
    public static class StreamStuff
    {
        private static readonly Encoding encoding = new UTF8Encoding(false);

        internal static int read_exact(Stream src, byte[] dest, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = src.Read(dest, done, count - done);
                if (n <= 0) break;
                done += n;
            }
            return done;
        }

        private static byte[] pop_bytes(Stream src, int count)
        {
            byte[] b = new byte[count];
            if (read_exact(src, b, count) != count)
                throw new StoreException("Неожиданный конец данных");
            return b;
        }

        public static void push(this Stream dest, byte value) { dest.WriteByte(value); }
        public static void push(this Stream dest, sbyte value) { dest.WriteByte((byte)value); }
        public static void push(this Stream dest, bool value) { dest.WriteByte((byte)(value ? 1 : 0)); }
        public static void push(this Stream dest, short value) { dest.Write(BitConverter.GetBytes(value), 0, 2); }
        public static void push(this Stream dest, ushort value) { dest.Write(BitConverter.GetBytes(value), 0, 2); }
        public static void push(this Stream dest, int value) { dest.Write(BitConverter.GetBytes(value), 0, 4); }
        public static void push(this Stream dest, uint value) { dest.Write(BitConverter.GetBytes(value), 0, 4); }
        public static void push(this Stream dest, long value) { dest.Write(BitConverter.GetBytes(value), 0, 8); }
        public static void push(this Stream dest, ulong value) { dest.Write(BitConverter.GetBytes(value), 0, 8); }
        public static void push(this Stream dest, double value) { dest.Write(BitConverter.GetBytes(value), 0, 8); }
        public static void push(this Stream dest, string value)
        {
            if (value == null)
            {
                push(dest, -1);
                return;
            }
            byte[] b = encoding.GetBytes(value);
            push(dest, b.Length);
            dest.Write(b, 0, b.Length);
        }

        public static byte pop_byte(this Stream src) { return pop_bytes(src, 1)[0]; }
        public static sbyte pop_sbyte(this Stream src) { return (sbyte)pop_bytes(src, 1)[0]; }
        public static bool pop_bool(this Stream src) { return pop_bytes(src, 1)[0] != 0; }
        public static short pop_short(this Stream src) { return BitConverter.ToInt16(pop_bytes(src, 2), 0); }
        public static ushort pop_ushort(this Stream src) { return BitConverter.ToUInt16(pop_bytes(src, 2), 0); }
        public static int pop_int(this Stream src) { return BitConverter.ToInt32(pop_bytes(src, 4), 0); }
        public static uint pop_uint(this Stream src) { return BitConverter.ToUInt32(pop_bytes(src, 4), 0); }
        public static long pop_long(this Stream src) { return BitConverter.ToInt64(pop_bytes(src, 8), 0); }
        public static ulong pop_ulong(this Stream src) { return BitConverter.ToUInt64(pop_bytes(src, 8), 0); }
        public static double pop_double(this Stream src) { return BitConverter.ToDouble(pop_bytes(src, 8), 0); }

        public static string pop_string(this Stream src)
        {
            int len = pop_int(src);
            if (len < 0) return null;
            return encoding.GetString(pop_bytes(src, len));
        }

        /// <summary>
        /// False at the end of the data, on a broken length, or for a stored null.
        /// </summary>
        public static bool try_pop_string(this Stream src, out string value)
        {
            value = null;
            byte[] lb = new byte[4];
            if (read_exact(src, lb, 4) != 4) return false;
            int len = BitConverter.ToInt32(lb, 0);
            if (len < 0) return false;
            byte[] b = new byte[len];
            if (read_exact(src, b, len) != len) return false;
            value = encoding.GetString(b);
            return true;
        }
    }
}
