/*
 * Extension helpers for the tokenizer: they sort token types into brackets, separators and
 * skippable text, and consume a token only when it matches. Each try method pops one token and, on
 * a mismatch, hands it back through rollback before returning false.
 */
namespace Tormeno.Net.Libs {
	public static class TokenizerHelper {

		public static bool isOpenBrace(this eToken t) {
			switch (t) {
				case eToken.BraceLeft:
				case eToken.BracketLeft:
				case eToken.CurlyLeft:
				case eToken.AngleLeft:
					return true;
				default:
					return false;
			}
		}

		public static bool isCloseBrace(this eToken t) {
			switch (t) {
				case eToken.BraceRight:
				case eToken.BracketRight:
				case eToken.CurlyRight:
				case eToken.AngleRight:
					return true;
				default:
					return false;
			}
		}

		public static bool isBrace(this eToken t) {
			return isOpenBrace(t) || isCloseBrace(t);
		}

		public static bool isSpace(this eToken t) {
			return t == eToken.EOL || t == eToken.LineComment || t == eToken.BlockComment;
		}

		public static bool isSeparator(this eToken t) {
			return t == eToken.Comma || t == eToken.Colon || t == eToken.Semi || t == eToken.Pipe;
		}

		public static bool tryPopToken(this Tokenizer t, eToken type, out Token dst) {
			// dst holds the popped token even when false is returned.
			dst = t.popToken();
			if (dst.Type == type)
				return true;
			t.rollback(dst);
			return false;
		}

		public static Token popTokenAndSkipSpace(this Tokenizer t) {
			Token v;
			do {
				// Loops until isSpace rejects a token; the skipped tokens are discarded, not
				// rolled back.
				v = t.popToken();
			} while (isSpace(v.Type));
			return v;
		}

		public static bool trySkip(this Tokenizer t, eToken type) {
			Token v = t.popToken();
			if (v.Type == type)
				return true;
			t.rollback(v);
			return false;
		}

		public static bool trySkip(this Tokenizer t, Token token) {
			Token v = t.popToken();
			// Both type and text must match; the string overload below checks the text only, and
			// the char overload accepts only a one-character value.
			if (v.Type == token.Type && v.Value == token.Value)
				return true;
			t.rollback(v);
			return false;
		}

		public static bool trySkip(this Tokenizer t, string value) {
			Token v = t.popToken();
			if (v.Value == value)
				return true;
			t.rollback(v);
			return false;
		}

		public static bool trySkip(this Tokenizer t, char value) {
			Token v = t.popToken();
			if (v.Value.Length == 1 && v.Value[0] == value)
				return true;
			t.rollback(v);
			return false;
		}
		public static bool trySkipDigraph(this Tokenizer p, string v) {
			Token t = p.popToken();
			if (t.Type == eToken.Digraph && t.Value == v)
				return true;
			p.rollback(t);
			return false;
		}
	}

}
