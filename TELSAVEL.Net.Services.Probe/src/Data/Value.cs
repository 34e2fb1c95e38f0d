/*
 * Defines the value interface through which record fields are read, plus string, integer and real
 * implementations that each keep their content in a public Value field. Each implementation
 * answers only the conversions suited to its kind and throws InvalidCastException for the rest. A
 * string gives only a string, while integers and reals give integer and real forms but never a
 * string.
 */
using System;

namespace TELSAVEL.Net.Services.Probe.Data {
    public interface iValue
    {
        /// <summary>
        /// Get integer representation of the value
        /// </summary>
        long asInteger();
        /// <summary>
        /// Get real representation of the value
        /// </summary>
        double asReal();
        /// <summary>
        /// Get string representation of the value
        /// </summary>
        string asString();
    }

    public class StringValue : iValue
    {
        /// <summary>
        /// There is no constructor, so Value starts as null and asString returns null until Value
        /// is set.
        /// </summary>
        public string Value;

        #region iValue interface implementation
        public long asInteger()
        {
            throw new InvalidCastException("Trying cast string to integer");
        }

        public double asReal()
        {
            throw new InvalidCastException("Trying cast string to real");
        }

        public string asString()
        {
            return Value;
        }
        #endregion
    }

    public class IntegerValue : iValue
    {
        public long Value;

        public IntegerValue(long v = 0)
        {
            Value = v;
        }

        #region iValue interface implementation
        public long asInteger()
        {
            return Value;
        }

        public double asReal()
        {
            // The implicit long-to-double conversion loses precision above 2^53; for example,
            // 9007199254740993 comes back as 9007199254740992.
            return Value;
        }

        public string asString()
        {
            throw new InvalidCastException("Trying cast integer to string");
        }
        #endregion
    }

    public class RealValue : iValue
    {
        public double Value;

        public RealValue(double v = 0)
        {
            Value = v;
        }

#region iValue interface implementation
        public long asInteger()
        {
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
            return (long) Value;
        }

        public double asReal()
        {
            return Value;
        }

        public string asString()
        {
            throw new InvalidCastException("Trying cast real to string");
        }
        #endregion
    }
}
