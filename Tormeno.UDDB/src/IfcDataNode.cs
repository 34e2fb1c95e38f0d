/*
 * Parses a block whose body is kept as raw text. After the keyword it reads an optional name, then
 * the rest of that line as an argument string, then a brace-delimited body, and writes all three
 * as one XML element. The reader picks the node through tryProcess and then feeds it one token per
 * push call. In the argument and body states the node pulls further tokens straight from the
 * parser, so the whole body is consumed inside a single push. save writes and closes the element
 * itself, which is why close and the items hooks do nothing.
 */
using System;
using System.Linq;
using System.Text;

namespace Tormeno.UDDB
{
    class IfcDataNode : IfcNode
    {
        /// <summary>
        /// sReset is set by tryProcess and passes straight into sName on the first pushed token, so
        /// no token is spent on it.
        /// </summary>
        private enum State
        {
            sReset, sName, sArg, sValue
        }

        private State state;
        private string value;
        private string id;
        private string arg;
        /// <summary>
        /// Type of the last token copied into the body; it is only used to decide whether a space
        /// is needed before the next token.
        /// </summary>
        private IfcTokens prev_token_type;

        public IfcDataNode(IfcReader host, string name) : base(host, name)
        {
            this.value = string.Empty;
            this.id = string.Empty;
            this.arg = string.Empty;
        }

        public override PushResult push(IfcToken tok)
        {
            switch (state)
            {
                case State.sReset:
                    {
                        // The first token after the keyword fixes the line later written as
                        // src_line.
                        source_line_number = tok.Line;
                        this.id = string.Empty;
                        this.arg = string.Empty;
                        this.value = string.Empty;

                        state = State.sName;
                    }
                    goto case State.sName;
                case State.sName:
                    {
                        if (tok.check(IfcTokens.Token) || tok.check(IfcTokens.String))
                        {
                            this.id = tok.Text;
                        }
                        else if (tok.check(IfcTokens.NewLine) || tok.check(IfcTokens.UpCurly))
                        {
                            // A line end or '{' right after the keyword means there is no name and
                            // no arguments. The same token is reprocessed as the start of the
                            // value, so "lua {" opens the body at once.
                            state = State.sValue;
                            goto case State.sValue;
                        }
                        else
                        {
                            Host.error(getPath(), "Хочу имя, а вижу " + tok.ToString(), tok.Line);
                            return PushResult.Error;
                        }

                        state = State.sArg;
                        break;
                    }
                case State.sArg:
                    {
                        // Joins the Text of every token up to the line end with nothing in
                        // between, so tokens "a" and "b" give "ab". The closing NewLine or
                        // EndOfFile is consumed and not handed back to the reader.
                        StringBuilder sb = new StringBuilder();
                        while (true)
                        {
                            if (tok.check(IfcTokens.NewLine) || tok.check(IfcTokens.EndOfFile))
                            {
                                break;
                            }
                            sb.Append(tok.Text);
                            tok = this.Host.getParser().getNextToken();
                        }
                        this.arg = sb.ToString();

                        state = State.sValue;
                        break;
                    }
                case State.sValue:
                    {
                        // Line ends before the opening brace are skipped while the state stays
                        // sValue, so the '{' may sit on a later line.
                        if (tok.check(IfcTokens.NewLine) == false)
                        {
                            if (tok.check(IfcTokens.UpCurly) == false)
                            {
                                Host.error(getPath(), "Хочу '{', а вижу " + tok.ToString(), tok.Line);
                                return PushResult.Error;
                            }
                            tok = Host.getParser().getNextToken();

                            // Depth of nested braces inside the body; only a '}' seen at depth
                            // zero ends the block. For "{ a { b } }" the inner pair stays in the
                            // text and the last '}' ends it.
                            int br_cnt = 0;
                            StringBuilder sb = new StringBuilder();
                            while (true)
                            {
                                if (tok.check(IfcTokens.NewLine))
                                {
                                    // Besides the line break, a NewLine token also has its Text
                                    // appended further down, like every other token.
                                    sb.AppendLine();
                                }
                                else
                                {
                                    if (tok.check(IfcTokens.EndOfFile))
                                    {
                                        Host.error(getPath(), "Хочу '}', а вижу " + tok.ToString(), tok.Line);
                                        return PushResult.Error;
                                    }
                                    if (tok.check(IfcTokens.UpCurly))
                                    {
                                        ++br_cnt;
                                    }
                                    else if (tok.check(IfcTokens.DownCurly))
                                    {
                                        if (br_cnt == 0) // found end of block
                                        {
                                            // The final '}' is not added to the value. save runs
                                            // before Complete is returned, so the element is
                                            // already on the stream when the reader steps back to
                                            // the parent.
                                            this.value = sb.ToString();
                                            save();
                                            return PushResult.Complete;
                                        }
                                        --br_cnt;
                                    }
                                }

                                // добавить пробел между цифрами и токенами
                                if (prev_token_type == IfcTokens.Digit || prev_token_type == IfcTokens.Token)
                                {
                                    // Tokens arrive without their spacing, so two adjacent words
                                    // or numbers get a space between them: "x" then "1" gives "x
                                    // 1", while punctuation tokens are joined directly.
                                    if (tok.Type == IfcTokens.Digit || tok.Type == IfcTokens.Token)
                                    {
                                        sb.Append(' ');
                                    }
                                }

                                // String tokens are written back inside double quotes, so the body
                                // keeps them as string literals.
                                if (tok.check(IfcTokens.String))
                                {
                                    sb.Append('"');
                                    sb.Append(tok.Text);
                                    sb.Append('"');
                                }
                                else
                                {
                                    sb.Append(tok.Text);
                                }
                                prev_token_type = tok.Type;

                                tok = Host.getParser().getNextToken();
                            }
                        }
                        break;
                    }
            }

            return PushResult.Ok;
        }
        public override bool tryProcess(IfcToken tok)
        {
            // Matches only the exact keyword. The keyword token itself is never pushed, so the
            // token after it starts the new parse.
            if (tok.Text != Name)
            {
                return false;
            }
            state = State.sReset;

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
        }
        private void save()
        {
            // Empty name or args are still written, as empty attributes, and the body goes out as
            // CDATA.
            var ws = Host.getStream();
            ws.write_open_node(this.Name);
            ws.write_attr("name", this.id);
            ws.write_attr("args", this.arg);
            ws.write_attr("src_line", this.source_line_number.ToString());
            ws.write_cdata(this.value);
            ws.write_close_node();
            save_attr();
        }
    }
}
