/*
 * Drives the parse of a declaration file and builds the grammar it follows. The constructor
 * assembles a tree of pattern nodes (global, then interface and device, then typedef, property,
 * method and the rest), each matched by its keyword. load pulls tokens from IfcParser and hands
 * each to push. push either forwards the token to the node that is reading a header line or,
 * between headers, handles braces, attributes, access-mode labels and keywords that start a child
 * node. current_node and last_complete_node track the reader's place in the tree, and nodes write
 * XML through the shared stream from getStream. error formats messages and passes them to
 * Ouroboros.Instance.error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    public class IfcReader
    {
        #region --FIELDS-------------------
        /// <summary>
        /// True while current_node is parsing its header line; every token goes to that node until
        /// it returns Complete or Error.
        /// </summary>
        private bool build_node;
        private XmlStream xml;
        /// <summary>
        /// When non-null at the end of a pass, push runs another pass with this token in the same
        /// call.
        /// </summary>
        private IfcToken reply_token;
        /// <summary>
        /// Reused buffer for error text; error empties it on each call.
        /// </summary>
        private StringBuilder buff;
        private IfcParser parser;
        private IfcNode root;
        /// <summary>
        /// Pattern node whose children are tried against the next keyword; it starts at root.
        /// </summary>
        private IfcNode current_node;
        /// <summary>
        /// Node whose header has just completed. A following '{' enters it, while a new sibling or
        /// a '}' closes it; it is cleared once used.
        /// </summary>
        private IfcNode last_complete_node;
        /// <summary>
        /// Attributes and blobs read before a keyword; they are handed to the next matched node and
        /// then cleared.
        /// </summary>
        private List<IfcNode.Attribute> attr_list;

        #endregion //FIELDS
        #region --IO-Структура------------
        public IfcReader(XmlStream xml)
        {
            this.xml = xml;
            this.buff = new StringBuilder(4096);
            this.parser = new IfcParser();
            this.attr_list = new List<IfcNode.Attribute>();
            this.reply_token = null;
            last_complete_node = null;
            build_node = false;
            // build_patterns also sets current_node to the root, so patterns exist before any
            // load.
            build_patterns();
        }

        public void kill()
        {
            // Releases the pattern tree and drops the parser, stream and buffers, so the reader
            // cannot load after this.
            root.kill();
            parser = null;
            xml = null;
            buff = null;
            reply_token = null;
            last_complete_node = null;
        }

        /// <summary>
        /// Adds the members allowed inside an interface or device. Each IfcGroupNode flag list
        /// reads (type, args, dimension, inheritance, access): "method" takes a type, arguments and
        /// access, as in "method int get(int a)", and "array" takes a type and size, as in "array
        /// int buf[16]". Order matters because push uses the first child whose keyword matches.
        /// </summary>
        private void add_interface_stuff(IfcGroupNode node)
        {
            /* typedef */
            IfcGroupNode typedef = new IfcGroupNode(this, "typedef", true, false, false, false, false);

            typedef.addChild(new IfcStringParam(this, "title", true));
            typedef.addChild(new IfcStringParam(this, "desc", true));
            typedef.addChild(new IfcStringParam(this, "unit", true));
            typedef.addChild(new IfcParam(this, "id"));
            typedef.addChild(new IfcParam(this, "max"));
            typedef.addChild(new IfcParam(this, "min"));
            typedef.addChild(new IfcParam(this, "default", true));
            typedef.addChild(new IfcParam(this, "length"));
            typedef.addChild(new IfcParam(this, "precision"));
            typedef.addChild(new IfcStringParam(this));

            /* property */
            IfcGroupNode property = new IfcGroupNode(this, "property", true, false, false, false, true);

            property.addChild(new IfcParam(this, "id"));
            property.addChild(new IfcStringParam(this, "title", true));
            property.addChild(new IfcStringParam(this, "desc", true));
            property.addChild(new IfcParam(this, "const"));
            property.addChild(new IfcStringParam(this));

            /* method */
            IfcGroupNode method = new IfcGroupNode(this, "method", true, true, false, false, true);

            method.addChild(new IfcParam(this, "id"));
            method.addChild(new IfcStringParam(this, "title", true));
            method.addChild(new IfcStringParam(this, "desc", true));
            method.addChild(new IfcStringParam(this));

            /* event */
            IfcGroupNode evnt = new IfcGroupNode(this, "event", false, true, false, false, true);

            evnt.addChild(new IfcParam(this, "id"));
            evnt.addChild(new IfcStringParam(this, "title", true));
            evnt.addChild(new IfcStringParam(this, "desc", true));
            evnt.addChild(new IfcStringParam(this));
            /* defines */
            IfcGroupNode define = new IfcGroupNode(this, "define", true, false, false, true, true);

            // With inheritance on, the text after ':' may be a number or string, so "define int
            // LIMIT : 10" saves parent "10".
            define.addChild(new IfcParam(this, "id"));
            define.addChild(new IfcStringParam(this, "title", true));
            define.addChild(new IfcStringParam(this, "desc", true));
            define.addChild(new IfcConst(this));

            /* array  */
            IfcGroupNode array = new IfcGroupNode(this, "array", true, false, true, false, false);
            array.addChild(new IfcStringParam(this, "title", true));
            array.addChild(new IfcStringParam(this, "desc", true));
            array.addChild(new IfcParam(this, "id"));
            array.addChild(new IfcStringParam(this));

            /* struct */
            IfcGroupNode arItem = new IfcGroupNode(this, "item", true, false, false, false, false);
            arItem.addChild(new IfcStringParam(this, "title", true));
            arItem.addChild(new IfcStringParam(this, "desc", true));
            arItem.addChild(new IfcStringParam(this, "unit", true));
            // makeInplaceDeclStructItem(16) adds 17 nested item levels (n = 16 down to 0) below
            // this item.
            arItem.addChild(makeInplaceDeclStructItem(16));
            arItem.addChild(new IfcStringParam(this));

            IfcGroupNode structDef = new IfcGroupNode(this, "struct", false, false, false, true, false);
            structDef.addChild(new IfcStringParam(this, "title", true));
            structDef.addChild(new IfcStringParam(this, "desc", true));
            structDef.addChild(new IfcParam(this, "id"));
            structDef.addChild(arItem);
            structDef.addChild(new IfcStringParam(this));

            /* bitfield */
            IfcGroupNode bfItem = new IfcGroupNode(this, "item", false, false, true, false, false);
            bfItem.addChild(new IfcStringParam(this, "title", true));
            bfItem.addChild(new IfcStringParam(this, "desc", true));
            bfItem.addChild(new IfcStringParam(this, "unit", true));
            bfItem.addChild(new IfcParam(this, "max"));
            bfItem.addChild(new IfcParam(this, "min"));
            bfItem.addChild(new IfcParam(this, "default"));
            bfItem.addChild(new IfcStringParam(this));

            IfcGroupNode bitfield = new IfcGroupNode(this, "bitfield", true, false, false, true, false);
            bitfield.addChild(new IfcParam(this, "id"));
            bitfield.addChild(new IfcStringParam(this, "title", true));
            bitfield.addChild(new IfcStringParam(this, "desc", true));
            bitfield.addChild(bfItem);
            bitfield.addChild(new IfcStringParam(this));

            /* enumerator */
            IfcGroupNode enumItem = new IfcGroupNode(this, "item", false, false, false, false, false);
            enumItem.addChild(new IfcStringParam(this, "title", true));
            enumItem.addChild(new IfcStringParam(this, "desc", true));
            enumItem.addChild(new IfcParam(this, "value"));
            enumItem.addChild(new IfcStringParam(this));

            IfcGroupNode enumerator = new IfcGroupNode(this, "enum", true, false, false, true, false);
            enumerator.addChild(new IfcParam(this, "id"));
            enumerator.addChild(new IfcStringParam(this, "title", true));
            enumerator.addChild(new IfcStringParam(this, "desc", true));
            enumerator.addChild(new IfcStringParam(this, "default", false));
            enumerator.addChild(new IfcStringParam(this, "unit", true));
            enumerator.addChild(enumItem);
            enumerator.addChild(new IfcStringParam(this));

            IfcGroupNode bindItem = new IfcGroupNode(this, "item", false, false, false, false, false);
            bindItem.addChild(new IfcParam(this, "id"));
            bindItem.addChild(new IfcStringParam(this, "title", true));
            bindItem.addChild(new IfcStringParam(this, "desc", true));
            bindItem.addChild(new IfcStringParam(this));

            /* Add childs to node */
            node.addChild(typedef);
            node.addChild(property);
            node.addChild(method);
            node.addChild(evnt);
            node.addChild(define);
            node.addChild(array);
            node.addChild(structDef);
            node.addChild(enumerator);
            node.addChild(bitfield);
            // The "lua" block is read by IfcDataNode, which keeps its braced body as text.
            node.addChild(new IfcDataNode(this, "lua"));
        }

        private IfcGroupNode makeNode(int n)
        {
            IfcGroupNode result = new IfcGroupNode(this, "node", false, true, false, false, false);
            result.OptionalArgs = true;

            result.addChild(new IfcParam(this, "id"));
            result.addChild(new IfcStringParam(this, "title", true));
            result.addChild(new IfcStringParam(this, "desc", true));
            if (n < 16)
            {
                result.addChild(makeNode(n + 1));
            }
            result.addChild(new IfcStringParam(this));

            return result;
        }

        /// <summary>
        /// Each call creates fresh objects and recurses until n reaches 0, so the chain has n + 1
        /// item levels.
        /// </summary>
        private IfcGroupNode makeInplaceDeclStructItem(int n)
        {
            IfcGroupNode node = new IfcGroupNode(this, "item", true, false, false, false, false);

            node.addChild(new IfcStringParam(this, "title", true));
            node.addChild(new IfcStringParam(this, "desc", true));
            node.addChild(new IfcStringParam(this, "unit", true));

            if (n > 0)
            {
                node.addChild(makeInplaceDeclStructItem(n - 1));
            }

            node.addChild(new IfcStringParam(this));
            return node;
        }

        private void build_patterns()
        {
            /* INTERFACE */
            IfcGroupNode interface_node = new IfcGroupNode(this, "interface", false, false, false, true, false);

            interface_node.addChild(new IfcParam(this, "id"));
            interface_node.addChild(new IfcStringParam(this, "title", true));
            interface_node.addChild(new IfcStringParam(this, "desc", true));
            this.add_interface_stuff(interface_node);
            interface_node.addChild(new IfcStringParam(this));

            /* DEVICE */
            IfcGroupNode device = new IfcGroupNode(this, "device", false, false, false, true, false);

            device.addChild(new IfcStringParam(this, "title", true));
            device.addChild(new IfcStringParam(this, "desc", true));

            device.addChild(new IfcParam(this, "id"));
            device.addChild(new IfcParam(this, "vid"));
            device.addChild(new IfcParam(this, "cid"));
            device.addChild(new IfcParam(this, "version"));

            // Inside a device, "interface" is a separate pattern with no children that takes ":
            // parent" and an access level, distinct from the top-level interface pattern.
            var iface_ = new IfcGroupNode(this, "interface", false, false, false, true, true);
            device.addChild(iface_);

            this.add_interface_stuff(device);
            device.addChild(new IfcStringParam(this));

            /* Сборка корневого объекта */
            this.root = new IfcGroupNode(this, "global", false, false, false, false, false);
            root.addChild(interface_node);
            root.addChild(device);
            this.current_node = root;
        }

        /// <summary>
        /// Wraps the output in a "file" element named after file_name. EndOfFile is never pushed,
        /// so only nodes that pull tokens themselves see it; the method returns false at the first
        /// token that push rejects.
        /// </summary>
        public bool load(string file_name, Stream @file)
        {
            parser.Stream = file;
            this.xml.write_open_node("file");
            this.xml.write_attr("name", file_name);


            while (true)
            {
                IfcToken tok = parser.getNextToken();
                if (tok.check(IfcTokens.EndOfFile))
                {
                    break;
                }
                if (this.push(tok) == false) return false;
            }
            this.xml.write_close_node();
            return true;
        }
        /// <summary>
        /// The message holds a fixed prefix, the line number, the path in brackets (left out when
        /// who is null or empty), then the text.
        /// </summary>
        public void error(string who, string text, int line)
        {
            buff.Length = 0;
            buff.Append("Ошибка в строке: ");
            buff.Append(line.ToString());
            if (who != null && who != string.Empty)
            {
                buff.Append(" [");
                buff.Append(who);
                buff.Append("]");
            }
            buff.Append(" - ");
            buff.Append(text);

            string text2 = buff.ToString();

            Ouroboros.Instance.error(text2);
        }
        /// <summary>
        /// Handles one token plus any reply_token queued behind it. An active header parse comes
        /// first, then braces, attributes, blobs, keywords and line ends, and anything else is an
        /// error. The result is false if any step in the call fails.
        /// </summary>
        private bool push(IfcToken t)
        {
            IfcToken token = t;
            bool result = true;
            do
            {
                if (build_node == true)
                {
                    // Error ends header parsing so the next token is read between headers again.
                    // Complete steps back to the parent and remembers the node for an optional '{'
                    // body.
                    IfcNode.PushResult pr = current_node.push(token);
                    switch (pr)
                    {
                        case IfcNode.PushResult.Ok:
                            goto L_CYCLE_END;
                        case IfcNode.PushResult.Error:
                            result = false;
                            build_node = false;
                            goto L_CYCLE_END;
                        case IfcNode.PushResult.Complete:
                            build_node = false;
                            last_complete_node = current_node;
                            current_node = current_node.Parent;
                            goto L_CYCLE_END;
                    }
                }

                if (token.check(IfcTokens.UpCurly))
                {
                    // '{' is only valid right after a completed header. It enters that node and
                    // clears last_complete_node, so a second '{' in a row is reported.
                    if (last_complete_node == null)
                    {
                        error(current_node.getPath(), "Лишний символ '{'", token.Line);
                        result = false;
                    }
                    else
                    {
                        current_node = last_complete_node;
                        last_complete_node = null;
                        current_node.items_begin();
                    }
                    goto L_CYCLE_END;
                }
                if (token.check(IfcTokens.DownCurly))
                {
                    // A completed child without a body of its own is closed first, so its element
                    // ends before the enclosing one.
                    if (last_complete_node != null)
                    {
                        last_complete_node.items_end();
                        last_complete_node.close();
                        last_complete_node = null;
                    }
                    // Attributes with no following keyword are reported, but result is left as it
                    // is, so loading goes on.
                    if (attr_list.Count != 0)
                    {
                        this.error("", "Лишний атрибут - " + attr_list[0].text, token.Line);
                        attr_list.Clear();
                    }

                    // Group headers leave their element open (IfcGroupNode.save writes no close),
                    // so the close called on the parent here adds one more close to the stream. At
                    // the root, whose Parent is null, the brace is an error.
                    IfcNode p = current_node.Parent;
                    if (p == null)
                    {
                        error("", "Лишний символ '}'", token.Line);
                        result = false;
                    }
                    else
                    {
                        current_node = p;
                        current_node.items_end();
                        current_node.close();
                    }
                    goto L_CYCLE_END;
                }
                if (token.check(IfcTokens.Attr))
                {
                    result = parseAttribute(token);
                    goto L_CYCLE_END;
                }

                if (token.check(IfcTokens.Blob))
                {
                    attr_list.Add(IfcNode.Attribute.makeBlobAttr(token.Text, token.Line));
                    result = true;
                    goto L_CYCLE_END;
                }
                if (token.check(IfcTokens.Token) || token.check(IfcTokens.UpSqrBracket))
                {
                    // Access labels such as "private:" are checked before keyword matching; a
                    // label changes the current node's level instead of starting a child.
                    if (testOnAccessMode(token))
                    {
                        goto L_CYCLE_END;
                    }
                    bool matched = false;
                    // Children are tried in order and the first match wins. The previously
                    // completed sibling is closed, the new node takes the current access level,
                    // and pending attributes are attached before its header is parsed.
                    for (int i = 0; i < current_node.getChildCount(); ++i)
                    {
                        if (current_node[i].tryProcess(token))
                        {
                            if (last_complete_node != null)
                            {
                                last_complete_node.close();
                            }
                            current_node[i].setAR(current_node.AR);
                            current_node = current_node[i];

                            if (this.attr_list.Count != 0)
                            {
                                foreach (IfcNode.Attribute attr in this.attr_list)
                                {
                                    current_node.pushAttr(attr);
                                }
                                this.attr_list.Clear();
                            }

                            build_node = true;
                            matched = true;

                            break;
                        }
                    }
                    result = matched;
                    if (matched == false)
                    {
                        error(current_node.getPath(), "Странное название паттерна - " + token.Text, token.Line);
                    }
                    goto L_CYCLE_END;
                }

                // Blank lines between declarations are skipped.
                if (token.check(IfcTokens.NewLine))
                {
                    goto L_CYCLE_END;
                }
                error(current_node.getPath(), "Хочу название паттерна, а вижу - " + token.ToString(), token.Line);
                result = false;

            L_CYCLE_END:
                {
                    token = null;
                    if (reply_token != null)
                    {
                        token = reply_token;
                        reply_token = null;

                    }
                }
            } while (token != null);

            return result;
        }
        public WriteStream getStream()
        {
            return xml;
        }
        public IfcParser getParser()
        {
            return parser;
        }
        #endregion //IO
        #region --МЕТОДЫ-------------------
        /// <summary>
        /// Looks the word up in mode_name and, only when a ':' follows, sets current_node's level
        /// to the entry at the same index in mode_level, so "protected:" gives User. Otherwise the
        /// peeked token is rolled back and the word goes on to keyword matching.
        /// </summary>
        private bool testOnAccessMode(IfcToken tok)
        {
            int idx = -1;

            for (int i = 0; i < mode_name.Length; ++i)
            {
                if (mode_name[i] == tok.Text)
                {
                    idx = i;
                    break;
                }
            }

            if (idx < 0)
            {
                return false;
            }

            var c = parser.getNextToken();
            if (c.check(IfcTokens.Colon) == false)
            {
                parser.rollback(c);
                return false;
            }

            current_node.setAR(mode_level[idx]);
            return true;
        }

        private bool parseAttribute(IfcToken tok)
        {
            this.attr_list.Add(new IfcNode.Attribute(tok.Text, tok.Line));
            return true;
        }
        #endregion

        /// <summary>
        /// Parallel arrays: index i of mode_name maps to index i of mode_level, so both must keep
        /// the same length and order. Several names share a level: "public", "normal" and "guest"
        /// all map to Guest.
        /// </summary>
        static string[] mode_name = { "public", "normal", "protected", "readonly", "private", "hidden", "guest", "user", "admin", "root" };
        static AccessLevel.eLevel[] mode_level = { AccessLevel.eLevel.Guest, AccessLevel.eLevel.Guest,
                                                   AccessLevel.eLevel.User,  AccessLevel.eLevel.Admin, AccessLevel.eLevel.Admin, AccessLevel.eLevel.Root,
                                                   AccessLevel.eLevel.Guest, AccessLevel.eLevel.User,  AccessLevel.eLevel.Admin, AccessLevel.eLevel.Root};
    }
}
