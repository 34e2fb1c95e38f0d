/*
 * Wraps a 64-bit integer value described by an iIntegerType, keeping the value within the type's
 * rules by sending every write through the IntegerValue setter and the type's check. Values arrive
 * from dynamic assignment, text parsing, copying from another instance, or binary and text
 * streams, and leave by rendering, streaming or dynamic conversion. A BitfieldInstance counts as a
 * compatible source in copyFrom and Equals. Binary encoding takes its width and signedness from
 * the type, so the type must not change between save and load.
 */
using System;
using System.Dynamic;

using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Tormeno.UDDB.Libs;

namespace Tormeno.Net.Desc
{
    public class IntegerInstance : Instance
    {
        /// <summary>
        /// Raw stored value; rendering, ToString and text saving read it directly instead of going
        /// through IntegerValue.
        /// </summary>
        private long val;
        private iIntegerType type;
        public IntegerInstance(iIntegerType t)
        {
            this.type = t;
            // Runs the setter with the type's default, so the default also passes through the
            // type's check.
            this.resetToDefault();
        }
        public long IntegerValue
        {
            get { return this.val; }
            set
            {
                long discr;
                // The value check writes out is what gets stored, not the input itself, and the
                // check's return code is discarded.
                this.type.check(value, out discr);
                this.val = discr;
            }
        }
        /// <summary>
        /// Tests a candidate without storing it: true only when check returns 0.
        /// </summary>
        public bool validate(long v)
        {
            long d;
            return type.check(v, out d) == 0;
        }
        public override iType Class
        {
            get { return this.type; }
        }
        public override dynamic Value
        {
            get { return this; }
            set
            {
                try
                {
                    // Convert.ToInt64 is tried first and turns null into 0. Any failure falls
                    // through to the string, Instance and error cases below.
                    IntegerValue = Convert.ToInt64(value);
                }
                catch(Exception e)
                {
                    if (value is string)
                        parse((string)value);
                    else if (value is Instance)
                        copyFrom((Instance)value);
                    else
                        throw new InstanceTypeMissmatchException(e, value.ToString() + " not assignable to IntegerInstance");
                }
            }
        }
        public override void copyFrom(Instance o)
        {
            IntegerInstance s = o as IntegerInstance;
            if (s == null)
            {
                BitfieldInstance bfs = o as BitfieldInstance;
                if (bfs == null)
                    throw new InstanceTypeMissmatchException();
                this.IntegerValue = bfs.BitfieldValue;
                return;
            }
            this.IntegerValue = s.IntegerValue;
        }
        public override void parse(string value)
        {
            try { this.IntegerValue = long.Parse(value); }
            catch (Exception e) { throw new InstanceArgumentException(e); }
        }
        public override void render(StringStream dest)
        {
            dest.push(this.val);
        }
        public override void resetToDefault()
        {
            this.IntegerValue = this.type.Default;
        }
        public override void save(SerialStream st)
        {
            SerialStreamStuff.push_integer(st, this.IntegerValue, this.type.Size, this.type.Signed);
        }
        public override void load(SerialStream st)
        {
            this.IntegerValue = SerialStreamStuff.pop_integer(st, this.type.Size, this.type.Signed);
        }
        public override bool update(SerialStream st)
        {
            // Compares the decoded number t with the previous value, before check can change what
            // gets stored.
            long lastvalue = this.IntegerValue;
            long t = SerialStreamStuff.pop_integer(st, this.type.Size, this.type.Signed);
            this.IntegerValue = t;
            return lastvalue != t;
        }
        public override bool Equals(Instance other)
        {
            IntegerInstance o = other as IntegerInstance;
            if (o == null)
            {
                BitfieldInstance bfo = other as BitfieldInstance;
                if (bfo == null)
                    throw new InstanceTypeMissmatchException();
                return this.IntegerValue == bfo.BitfieldValue;
            }
            return this.IntegerValue == o.IntegerValue;
        }
        public override string ToString()
        {
            return this.val.ToString();
        }
        protected override int InternalGetHashCode()
        {
            return this.IntegerValue.GetHashCode();
        }
        public override void save(StringStream st)
        {
            st.push(val);
        }
        public override void load(StringStream st)
        {
            string s;
            StringStream.Token t = st.pop_token(out s);
            // Only an integer-digit token is accepted; any other token throws with the text that
            // was read.
            if (t == StringStream.Token.IntegerDigit)
                IntegerValue = long.Parse(s);
            else
                throw new InstanceSerializationException("Failed load '" + s + "' as Integer");
        }
        public override bool observe(iInstanceObserver observator)
        {
            return observator.integer(this);
        }
        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            // Numeric targets are handled first by tryConvertLong, then a request for Instance
            // returns this object itself.
            if (Instance.tryConvertLong(this.IntegerValue, binder.ReturnType, out result))
                return true;
            else if (binder.ReturnType == typeof(Instance))
            {
                result = this;
                return true;
            }
            else if (binder.Explicit)
            {
                if (binder.ReturnType == typeof(string))
                {
                    result = IntegerValue.ToString();
                    return true;
                }
                else if (binder.ReturnType == typeof(bool))
                {
                    // Only explicit casts reach this point: 0 becomes false and any other value,
                    // such as 5, becomes true.
                    result = IntegerValue != 0;
                    return true;
                }
            }
            return base.TryConvert(binder, out result);
        }
    }
}
