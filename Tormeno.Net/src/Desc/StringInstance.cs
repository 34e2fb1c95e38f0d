/*
 * Holds one text value of an iStringType and moves it between plain strings, quoted text in a
 * StringStream and bytes in a SerialStream. Every assignment except the default goes through
 * StringValue, which turns null into empty text and cuts the text to type.Length for fixed-length
 * types. In binary form a fixed-length value takes type.Length with no prefix and is cut at its
 * first NUL on reading, while a variable-length value carries a one-byte length.
 */
using System.Dynamic;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Tormeno.UDDB.Libs;
namespace Tormeno.Net.Desc {
	public class StringInstance:Instance {
		iStringType type;
		string str;
		
		public StringInstance(iStringType t) {
			type=t;
			// resetToDefault assigns str directly, so the default skips the null and length rules
			// of StringValue.
			resetToDefault();
		}
		public string StringValue {
			get { return str;}
			set {str=value;
				if (str==null) str=string.Empty;
				// Example: a fixed-length type with Length 4 turns "abcdef" into "abcd";
				// variable-length text is kept whole here.
				if (type.FixedLength && (str.Length>type.Length)) str=str.Substring(0,type.Length);
			}
		}
		/// <summary>
		/// Checks without storing: null fails, and for a fixed-length type with Length 4, "abcd"
		/// passes and "abcde" fails.
		/// </summary>
		public bool validate(string s) {
			if (s==null) return false;
			if (!type.FixedLength) return true;
			return s.Length<=type.Length;
		}
		public int Length {
			get { return str!=null?str.Length:0;}
		}
		
		public override iType Class {
			get { return type;}
		}
		public override dynamic Value {
			get {return this;}
			set {
				dynamic v=value;
				// Any non-null value is stored as its ToString text, so 42 becomes "42".
				StringValue=v==null?null:v.ToString();
			}
		}
		public override void copyFrom(Instance o) {
			StringInstance s=o as StringInstance;
			if (s==null) throw new InstanceTypeMissmatchException();
			StringValue=s.StringValue;
		}
		
		public override void parse(string value) {
			string sx;
			// If the first token of value reads as a String token, its text is stored; otherwise
			// the raw input is kept as given.
			if (new StringStream(value,null).pop_token(out sx)==StringStream.Token.String) StringValue=sx;
			else StringValue=value;
		}
		public override void render(StringStream dest) {
			// A quote inside the value is doubled, as StringStream reads it back.
			dest.push('"');
			dest.push(StringValue?.Replace("\"","\"\""));
			dest.push('"');
		}
		public override void resetToDefault() {
			str=type.Default;
		}
		public override void save(SerialStream st) {
			if (!type.FixedLength) {
				// The length prefix is a single byte, so text beyond 255 chars is not written and
				// the prefix always matches the data that follows.
				int l=Length>255?255:Length;
				st.push_byte((byte)l);
				st.push_data(StringValue.Substring(0,l));
			} else {
				st.push_data(StringValue,type.Length);
			}
		}
		public override void load(SerialStream st) {
			int l=type.FixedLength?type.Length:st.pop_byte();
			StringValue=st.pop_data(l) as string;
			if (type.FixedLength) {
				// A NUL ends fixed-length text, so data "ab\0\0" loads as "ab".
				int i=str.IndexOf('\0');
				if (i>=0) str=str.Substring(0,i);
			}
		}
		public override bool update(SerialStream st) {
			string v=StringValue;
			int l=type.FixedLength?type.Length:st.pop_byte();
			StringValue=st.pop_data(l) as string;
			if (type.FixedLength) {
				int i=str.IndexOf('\0');
				if (i>=0) str=str.Substring(0,i);
			}
			// Reads exactly like load, then reports whether the text differs from the value held
			// before.
			return v!=StringValue;
		}
		public override bool Equals(Instance other) {
			StringInstance os=other as StringInstance;
			// A non-string instance throws rather than comparing unequal.
			if (os==null) throw new InstanceTypeMissmatchException();
			return StringValue==os.StringValue;
		}
		public override void save(StringStream st) {
			st.push('"');
			st.push(StringValue?.Replace("\"","\"\""));
			st.push('"');
		}
		public override void load(StringStream st) {
			string sx;
			StringStream.Token t=st.pop_token(out sx);
			// Identifiers and number tokens are accepted as well as quoted strings, so
			// unquoted words load as text.
			if (t==StringStream.Token.String || t==StringStream.Token.Token || t==StringStream.Token.IntegerDigit || t==StringStream.Token.RealDigit) StringValue=sx;
			else throw new InstanceSerializationException("Load String failed");
		}
		public override string ToString() {return str;}
		/// <summary>
		/// Hashes StringValue, the same text Equals compares.
		/// </summary>
		protected override int InternalGetHashCode() {return StringValue.GetHashCode();}
		
		public override bool observe(iInstanceObserver observator) {return observator.str(this);}
		public override bool TryConvert(ConvertBinder binder,out object result) {
			if (binder.ReturnType==typeof(string)) {
				result=StringValue;
				return true;
			} else if (binder.ReturnType==typeof(Instance)) {
				result=this;
				return true;
			}
			return base.TryConvert(binder,out result);
		}
		public override bool TryGetIndex(GetIndexBinder binder,object[] indexes,out object result) {
			if (binder.CallInfo.ArgumentCount==1 && binder.ReturnType==typeof(char)) {
				result=StringValue[(int) indexes[0]];
				return true;
			}
			return base.TryGetIndex(binder,indexes,out result);
		}
		public override bool TryGetMember(GetMemberBinder binder,out object result) {
			if (binder.Name=="Length" && binder.ReturnType==typeof(int)) {
				result=Length;
				return true;
			}
			return base.TryGetMember(binder,out result);
		}
	}
}
