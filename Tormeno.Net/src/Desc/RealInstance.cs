/*
 * Holds a double value described by an iRealType, sending every write through the RealValue setter
 * and the type's check. Values arrive through dynamic assignment, invariant-culture parsing,
 * copying from another RealInstance, or binary and text streams. The binary format is fixed point,
 * built from the type's Size and FractionSize, while text output uses the type's Precision.
 * Equality allows for small differences, up to Epsilon.
 */
using System;
using System.Dynamic;
using System.Globalization;

using Tormeno.Net.Libs;
using Tormeno.UDDB.Libs;

namespace Tormeno.Net.Desc
{
    public class RealInstance : Instance
    {
        double val;
        iRealType type;
        /// <summary>
        /// Tolerance used by Equals; values closer than this count as equal.
        /// </summary>
        public const double Epsilon = 0.0001;
        public RealInstance(iRealType t)
        {
            this.type = t;
            this.resetToDefault();
        }
        public double RealValue
        {
            get
            {
                return this.val;
            }
            set
            {
                double nv;
                // The value check writes out is stored. With RealType's check, assigning 150 when
                // Max is 100 stores 100.
                this.type.check(value, out nv);
                this.val = nv;
            }
        }
        public bool validate(double v)
        {
            double d;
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
                    // The dynamic cast performs a runtime numeric conversion. If it fails, the
                    // fallback below handles strings, other Instances, or throws.
                    RealValue = (double)(dynamic)value;
                }
                catch (Exception e)
                {
                    if (value is string)
                        parse((string)value);
                    else if (value is Instance)
                        copyFrom((Instance)value);
                    else
                        throw new InstanceTypeMissmatchException(e, value.ToString() + " not assignable to RealInstance");
                }
            }
        }
        public override void copyFrom(Instance o)
        {
            RealInstance s = o as RealInstance;
            // Only another RealInstance can be copied; integer instances are rejected.
            if (s == null)
                throw new InstanceTypeMissmatchException();
            RealValue = s.RealValue;
        }
        public override void parse(string value)
        {
            // Float style with invariant culture reads "1.5" as 1.5 and accepts exponents,
            // whatever the current culture.
            try { this.RealValue = double.Parse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture); }
            catch (Exception e) { throw new InstanceArgumentException(e); }
        }
        public override void render(StringStream dest)
        {
            dest.push(val, type.Precision);
        }
        public override void resetToDefault()
        {
            this.RealValue = this.type.Default;
        }
        public override void save(SerialStream st)
        {
            SerialStreamStuff.push_fixedpoint(st, this.RealValue, this.type.Size, this.type.FractionSize);
        }
        public override void load(SerialStream st)
        {
            this.RealValue = SerialStreamStuff.pop_fixedpoint(st, this.type.Size, this.type.FractionSize);
        }
        public override bool update(SerialStream st)
        {
            double valueOld = this.RealValue;
            // Compares the decoded number with the previous value, before check can change what
            // gets stored.
            double valueNew = SerialStreamStuff.pop_fixedpoint(st, this.type.Size, this.type.FractionSize);
            this.RealValue = valueNew;
            return valueOld != valueNew;
        }
        public override bool Equals(Instance other)
        {
            RealInstance o = other as RealInstance;
            // Values of any other kind are simply unequal; this does not throw.
            if (o == null)
                return false;
            // Example: 1.00005 vs 1.0 differ by 0.00005, which is below Epsilon, so they are
            // equal; 1.0002 vs 1.0 are not.
            return Math.Abs(this.RealValue - o.RealValue) < Epsilon;
        }
        public override void save(StringStream st)
        {
            st.push(val, type.Precision);
        }
        public override void load(StringStream st)
        {
            string s;
            StringStream.Token t = st.pop_token(out s);
            // An integer token is taken too ("5" loads as 5.0).
            if (t == StringStream.Token.IntegerDigit || t == StringStream.Token.RealDigit)
                RealValue = double.Parse(s, StringStream.NumberFormat);
            else
                throw new InstanceSerializationException("Failed load '" + s + "' as Real");
        }
        public override string ToString()
        {
            return StringStream.formatDouble(this.val, type.Precision);
        }
        protected override int InternalGetHashCode()
        {
            return this.RealValue.GetHashCode();
        }
        public override bool observe(iInstanceObserver observator)
        {
            return observator.real(this);
        }
        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (binder.ReturnType == typeof(double))
            {
                result = RealValue;
                return true;
            }
            else if (binder.ReturnType == typeof(float))
            {
                result = (float)RealValue;
                return true;
            }
            else if (binder.ReturnType == typeof(int))
            {
                // The cast truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
                result = (int)RealValue;
                return true;
            }
            else if (binder.ReturnType == typeof(Instance))
            {
                result = this;
                return true;
            }
            return base.TryConvert(binder, out result);
        }
    }
}
