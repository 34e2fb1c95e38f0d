/*
 * Extension helpers over eToken and Tokenizer. They classify token types and match the next token
 * by popping it. On a mismatch, or for a plain look ahead, the token goes back through the
 * tokenizer's single rollback slot. A token the caller has already rolled back is popped first and
 * pushed back again on a mismatch, so it is not lost.
 */
using System;

namespace Tormeno.Net.Libs.JSON
{
    public static class TokenizerHelper
    {
        public static bool isOpenBrace(this eToken t)
        {
            switch(t)
            {
                case eToken.BraceLeft:
                case eToken.BracketLeft:
                case eToken.CurlyLeft:
                case eToken.AngleLeft:
                    return true;
                default:break;
            }
            return false;
        }
        public static bool isCloseBrace(this eToken t)
        {
            switch (t)
            {
                case eToken.BraceRight:
                case eToken.BracketRight:
                case eToken.CurlyRight:
                case eToken.AngleRight:
                    return true;
                default: break;
            }
            return false;
        }
        public static bool isBrace(this eToken t)
        {
            return t.isOpenBrace() || t.isCloseBrace();
        }

        /// <summary>
        /// Line ends and comments count as space, so popTokenAndSkipSpace drops them; EOF is not
        /// space, so that loop ends at the end of input.
        /// </summary>
        public static bool isSpace(this eToken t)
        {
            return (t == eToken.EOL) || (t == eToken.LineComment) || (t == eToken.BlockComment);
        }
        public static bool isSeparator(this eToken t)
        {
            return (t == eToken.Comma) || (t == eToken.Colon) || (t == eToken.Semi) || (t == eToken.Pipe);
        }

        /// <summary>
        /// On a mismatch dst still holds the popped token, which is also pushed back.
        /// </summary>
        public static bool tryPopToken(this Tokenizer t, eToken type, out Token dst)
        {
            dst = t.popToken();
            if (dst.Type == type)
            {
                return true;
            }
            t.rollback(dst);
            return false;
        }

        public static Token popTokenAndSkipSpace(this Tokenizer t)
        {
            Token tok;
            do
            {
                tok = t.popToken();
            } while (tok.Type.isSpace());
            return tok;
        }
        public static bool trySkip(this Tokenizer t, eToken type)
        {
            Token tok = t.popToken();
            if (tok.Type == type)
            {
                return true;
            }
            t.rollback(tok);
            return false;
        }
        /// <summary>
        /// Matches both Type and Value; punctuation tokens have a null Value, so pass one with a
        /// null Value to match them.
        /// </summary>
        public static bool trySkip(this Tokenizer t, Token token)
        {
            Token tok = t.popToken();
            if ((tok.Type == token.Type) && (tok.Value == token.Value))
            {
                return true;
            }
            t.rollback(tok);
            return false;
        }
        /// <summary>
        /// Compares only Value, whatever the type, so an Atom and a String with the same text both
        /// match; punctuation has a null Value, so trySkip(",") does not match a Comma.
        /// </summary>
        public static bool trySkip(this Tokenizer t, string value)
        {
            Token tok = t.popToken();
            if (tok.Value == value)
            {
                return true;
            }
            t.rollback(tok);
            return false;
        }

        /// <summary>
        /// Looks ahead by popping and then rolling back, which leaves the tokenizer where it was.
        /// </summary>
        public static Token peek(this Tokenizer t)
        {
            Token tok = t.popToken();
            t.rollback(tok);
            return tok;
        }
        public static bool checkNext(this Tokenizer t, eToken type)
        {
            Token tok = t.popToken();
            t.rollback(tok);
            return tok.Type == type;
        }
        public static bool checkNext(this Tokenizer t, string v)
        {
            Token tok = t.popToken();
            t.rollback(tok);
            return tok.Value == v;
        }

        /// <summary>
        /// Returns 0 to 15 for one hex digit of either case and -1 otherwise; for example, 'b'
        /// gives 11.
        /// </summary>
        public static int decodeHexChar(this char c)
        {
            if ((c >= '0') && (c <= '9')) { return (int)(c - '0'); }
            if ((c >= 'a') && (c <= 'f')) { return (int)(c - 'a') + 10; }
            if ((c >= 'A') && (c <= 'F')) { return (int)(c - 'A') + 10; }
            return -1;
        }
    }

}
