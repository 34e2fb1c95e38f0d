/*
 * Parses one header line of a structured declaration and writes it as an XML element whose body
 * stays open for children. The constructor flags decide which parts the line carries: a type
 * (optionally dotted), a name, a "[size]", a typed argument list in parentheses and a ": parent".
 * push walks a State enum through these parts one token at a time. When a part is switched off, it
 * jumps ahead with goto case, so the next part sees the same token. parse_types and parse_args
 * read types and arguments, peeking at the parser and rolling back where needed. At the line end,
 * save writes the open element, and close, called later by the reader, writes the matching close.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.UDDB
{
    class IfcGroupNode : IfcNode
    {
        #region --FIELDS---------------------------------
        /// <summary>
        /// Position within the header line; tryProcess sets it to Reset and push advances it.
        /// </summary>
        private State state;
        /// <summary>
        /// Position within the argument list; it is only used while state is ArgsParse.
        /// </summary>
        private ArgState arg_state;
        /*
         * Параметры текущей ноды
         */
        protected string type_field;
        /// <summary>
        /// The parsed parts live in the pattern object itself, so they describe only the latest
        /// declaration this node matched. name_field stays null until the Name state runs.
        /// </summary>
        protected string name_field;
        protected string size_field;
        protected string parent_field;
        /*
         * Аргументы целевого узла
         */
        private Argument argument;
        /// <summary>
        /// Scratch value filled by parse_args. Argument is a struct, so each Add stores a copy and
        /// the field can be reused for the next argument.
        /// </summary>
        private List<Argument> args_list;
        /*
         * критерии группировки
         */
        protected bool type_token;
        /// <summary>
        /// Each flag comes from the matching constructor argument. It controls both whether push
        /// expects that part and whether save writes it.
        /// </summary>
        protected bool args_token;
        protected bool dim_token;
        protected bool parent_token;
        protected bool access_token;
        /// <summary>
        /// True only for the one-argument constructor. Such a node reads no name and expects a line
        /// end right after the keyword.
        /// </summary>
        protected bool simple_group;
        #endregion //FIELDS
        #region --IO-Структура----------------------------
        public IfcGroupNode(IfcReader host, string pattern)
            : base(host, pattern)
        {
            simple_group = true;
            type_token = false;
            args_token = false;
            dim_token = false;
            parent_token = false;
            access_token = false;
            argument = new Argument();
            args_list = new List<Argument>();
        }
        public IfcGroupNode(IfcReader host, string pattern, bool type, bool args, bool dimension, bool inheritance, bool access)
            : base(host, pattern)
        {
            simple_group = false;
            type_token = type;
            args_token = args;
            dim_token = dimension;
            parent_token = inheritance;
            access_token = access;
            argument = new Argument();
            args_list = new List<Argument>();
        }

        /// <summary>
        /// When set, a missing '(' is not an error, and the token goes on to the Colon state as if
        /// the node had no argument list.
        /// </summary>
        public bool OptionalArgs { get; set; }
        /// <summary>
        /// Builds a dotted path for error messages from the parent chain. Each level uses its
        /// parsed name if it has one, otherwise its keyword: a root "global" with an interface
        /// parsed as "Motor" gives "global.Motor".
        /// </summary>
        public override string getPath()
        {
            if (Parent == null)
            {
                if (name_field == null)
                {
                    return Name;
                }

                return name_field;
            }

            if (name_field == null)
            {
                return (Parent.getPath() + "." + Name);
            }

            return Parent.getPath() + "." + name_field;
        }
        public override PushResult push(IfcToken tok)
        {
            switch (state)
            {
                case State.Reset:
                    {
                        source_line_number = tok.Line;
                        if (simple_group == false)
                        {
                            goto case State.Type;
                        }
                        goto case State.LF;
                    }
                case State.Type:
                    {
                        // parse_types may pull the extra "." and second name of a type such as
                        // "Base.Int". So the state is advanced and Ok is returned, rather than
                        // checking an already consumed token as the name; parse_types only returns
                        // Complete or Error.
                        if (type_token == true)
                        {
                            PushResult r = parse_types(tok, out type_field);
                            switch (r)
                            {
                                case PushResult.Complete:
                                    state = State.Name;
                                    return PushResult.Ok;
                                case PushResult.Error:
                                    return PushResult.Error;
                            }
                        }
                        // With no type expected, the same token is checked as the name.
                        goto case State.Name;
                    }
                case State.Name:
                    {
                        if (!tok.check(IfcTokens.Token))
                        {
                            Host.error(getPath(), "Хочу имя, а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }

                        name_field = tok.Text;
                        state = State.UpSqrBracket;
                        break;
                    }
                case State.UpSqrBracket:
                    {
                        // Without a dimension, the token after the name is passed unchanged to the
                        // argument check.
                        if (dim_token == false)
                        {
                            goto case State.Args;
                        }

                        if (tok.check(IfcTokens.UpSqrBracket) == false)
                        {
                            Host.error(getPath(), "Хочу символ '[', а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }
                        state = State.Size;
                        break;
                    }
                case State.Size:
                    {
                        // Empty brackets record size "0" and let the same ']' close the dimension,
                        // so "buf[]" and "buf[0]" save the same size.
                        if (tok.check(IfcTokens.DownSqrBracket))
                        {
                            size_field = "0";
                            goto case State.DownSqrBracket;
                        }

                        if (!tok.check(IfcTokens.Digit))
                        {
                            Host.error(getPath(), "Хочу цифру, а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }
                        size_field = tok.Text;
                        state = State.DownSqrBracket;
                        break;
                    }
                case State.DownSqrBracket:
                    {
                        if (tok.check(IfcTokens.DownSqrBracket) == false)
                        {
                            Host.error(getPath(), "Хочу символ ']', а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }
                        state = State.Args;
                        break;
                    }
                case State.Args:
                    {
                        if (args_token == false)
                        {
                            // Without an argument list, the token goes unchanged to the parent
                            // check.
                            goto case State.Colon;
                        }
                        if (tok.check(IfcTokens.UpBracket) == false)
                        {
                            // With optional args, a token other than '(' is handed on to Colon
                            // without being consumed.
                            if (OptionalArgs)
                            {
                                state = State.Colon;
                                goto case State.Colon;
                            }
                            Host.error(getPath(), "Хочу символ '(', а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }
                        // The '(' is consumed here; parse_args starts fresh on the first token
                        // inside the brackets.
                        state = State.ArgsParse;
                        arg_state = ArgState.Reset;
                        break;
                    }
                case State.ArgsParse:
                    {
                        // parse_args gets one token per push. Its Complete consumes the ')', and
                        // the next pushed token reaches Colon.
                        PushResult r = parse_args(tok);
                        switch (r)
                        {
                            case PushResult.Error:
                                return PushResult.Error;
                            case PushResult.Complete:
                                state = State.Colon;
                                break;
                        }
                        break;
                    }
                case State.Colon:
                    {
                        if (parent_token == false)
                        {
                            goto case State.LF;
                        }

                        // Cleared so that a header without ':' saves no parent attribute.
                        this.parent_field = string.Empty;

                        if (tok.isLineEnd() == true)
                        {
                            goto case State.LF;
                        }

                        if (tok.check(IfcTokens.Colon) == false)
                        {
                            Host.error(getPath(), "Хочу символ ':', а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }
                        state = State.Parent;
                        break;
                    }
                case State.Parent:
                    {
                        // The parent may be a name, number or string, optionally followed by
                        // ".Name", so ": Base.Motor" gives "Base.Motor" and ": 10" gives "10". The
                        // token after a single part is peeked and rolled back so that the LF state
                        // still sees it.
                        if (tok.check(IfcTokens.Token) == false && tok.check(IfcTokens.Digit) == false && tok.check(IfcTokens.String) == false)
                        {
                            Host.error(getPath(), "Хочу название, строку или число, а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }

                        this.parent_field = tok.Text;
                        var test = Host.getParser().getNextToken();
                        if (test.check(IfcTokens.Dot) == true)
                        {
                            test = Host.getParser().getNextToken();
                            if (test.check(IfcTokens.Token) == false)
                            {
                                Host.error(this.getPath(), "Хочу имя базового типа, а вижу " + test.ToString(), test.Line);
                                return PushResult.Error;
                            }
                            this.parent_field += "." + test.Text;
                        }
                        else
                        {
                            Host.getParser().rollback(test);
                        }
                        state = State.LF;
                        break;
                    }
                case State.LF:
                    {
                        // Completion needs a line end. save writes the element, and Complete tells
                        // the reader to step back to the parent and remember this node for a
                        // following '{'.
                        if (tok.isLineEnd() == true)
                        {
                            save();
                            return PushResult.Complete;
                        }

                        // A stray ':' on a node without inheritance gets an extra, more specific
                        // message; the generic line-end error is still reported after it.
                        if (tok.check(IfcTokens.Colon) == true && parent_token == false)
                        {
                            Host.error(getPath(), "Элемент " + Name + " не поддерживает наследование.", tok.Line);
                        }

                        Host.error(getPath(), "Хочу символ конца строки, а вижу " + tok.ToString(), tok.Line);
                        return PushResult.Error;
                    }
            }
            return PushResult.Ok;
        }
        public override bool tryProcess(IfcToken tok)
        {
            // Every per-declaration field is reset here because the same pattern object is reused
            // for each declaration it matches. The access level starts at Guest, and the reader
            // then overwrites it with the parent's level through setAR.
            if (tok.Text != Name)
            {
                return false;
            }

            state = State.Reset;
            arg_state = ArgState.Reset;
            args_list.Clear();
            name_field = null;
            this.parent_field = string.Empty;
            AR = AccessLevel.eLevel.Guest;
            return true;
        }
        public override void items_begin()
        {
        }
        public override void items_end()
        {
        }
        public override void close()
        {
            // Writes the close for the element that save left open. The reader calls it when a '}'
            // or a following sibling shows the node is finished.
            Host.getStream().write_close_node();
        }
        #endregion //IO
        #region --MISC----------------------------------
        private enum ArgState
        {
            Reset, Name, Comma
        }
        private struct Argument
        {
            public string type;
            public string name;
        }

        private enum State
        {
            Reset, Type, Name, Args, ArgsParse, UpSqrBracket, Size, DownSqrBracket, Colon, Parent, LF
        }

        /// <summary>
        /// Writes the open element and its attributes but no close, so child elements written later
        /// nest inside it. Example: "method int get(int a)" gives name "get", type "int", access
        /// and src_line attributes, plus an args child with one item.
        /// </summary>
        private void save()
        {
            var ws = Host.getStream();
            ws.write_open_node(this.Name);

            if (simple_group == false)
            {
                ws.write_attr("name", name_field);
            }

            if (type_token == true)
                ws.write_attr("type", type_field);

            if (dim_token == true)
                ws.write_attr("size", size_field);

            // A header with no ':' leaves parent_field empty, so the attribute is left out.
            if (parent_token == true && parent_field != string.Empty)
                ws.write_attr("parent", parent_field);

            if (access_token == true)
                ws.write_attr("access", AR.ToString());
            ws.write_attr("src_line", source_line_number.ToString());
            if (args_token == true)
            {
                ws.write_open_node("args");

                foreach (var a in args_list)
                {
                    ws.write_open_node("item");
                    ws.write_attr("name", a.name);
                    ws.write_attr("type", a.type);
                    ws.write_close_node();
                }

                ws.write_close_node();
            }

            this.save_attr();
        }
        /// <summary>
        /// Reads "Name" or "Name.Name". The token after the first name is peeked and rolled back if
        /// it is not a dot, so the caller's next push still sees it.
        /// </summary>
        private PushResult parse_types(IfcToken tok, out string type)
        {
            type = "";
            if (tok.check(IfcTokens.Token) == false)
            {
                Host.error(getPath(), "Хочу название типа, а вижу " + tok.ToString(), tok.Line);
                return PushResult.Error;
            }
            type = tok.Text;
            var t = Host.getParser().getNextToken();
            if (t.check(IfcTokens.Dot) == false)
            {
                Host.getParser().rollback(t);
                return PushResult.Complete;
            }
            t = Host.getParser().getNextToken();
            if (t.check(IfcTokens.Token) == false)
            {
                Host.error(getPath(), "Хочу название типа, а вижу " + t.ToString(), t.Line);
                return PushResult.Error;
            }
            type += "." + t.Text;
            return PushResult.Complete;
        }
        /// <summary>
        /// Accepts "(type name, type name, ...)" one token per call, so "(int a, Foo.B b)" stores
        /// (int, a) and (Foo.B, b). "()" completes at once in Reset, and since Reset also accepts
        /// ')', "(int a,)" completes too.
        /// </summary>
        private PushResult parse_args(IfcToken tok)
        {
            switch (arg_state)
            {
                case ArgState.Reset:
                    {
                        if (tok.check(IfcTokens.DownBracket))
                        {
                            return PushResult.Complete;
                        }

                        switch (parse_types(tok, out this.argument.type))
                        {
                            case PushResult.Complete:
                                arg_state = ArgState.Name;
                                break;
                            case PushResult.Error:
                                return PushResult.Error;
                        }
                        break;
                    }
                case ArgState.Name:
                    {
                        if (tok.check(IfcTokens.Token) == false)
                        {
                            Host.error(getPath(), "Хочу имя аргумента, а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }
                        this.argument.name = tok.Text;
                        // The struct is copied into the list, so the next argument can reuse
                        // this.argument.
                        args_list.Add(this.argument);
                        arg_state = ArgState.Comma;
                        break;
                    }
                case ArgState.Comma:
                    {
                        if (tok.check(IfcTokens.DownBracket))
                        {
                            return PushResult.Complete;
                        }
                        if (tok.check(IfcTokens.Comma))
                        {
                            // After a comma the next token must start another type.
                            arg_state = ArgState.Reset;
                        }
                        else
                        {
                            Host.error(getPath(), "Хочу ',' или ')', а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }
                        break;
                    }
            }

            return PushResult.Ok;
        }
        #endregion //MISC
    }
}
