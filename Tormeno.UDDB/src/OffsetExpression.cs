/*
 * Turns offset callbacks from an instance walk into compact text. Braces mark groups, a number or
 * '*' followed by ',' is a fixed or indirect offset, '$' ends a loop count and 'b' marks a bit
 * offset.
 */
using System.Linq;
using System.Text;

namespace Tormeno.UDDB
{
    public class OffsetExpression : iOffsetExtractor
    {
        StringBuilder sb;

        public OffsetExpression()
        {
            sb = new StringBuilder(100);
        }

        private void clear()
        {
            sb.Length = 0;
        }

        public void open()
        {
            sb.Append('{');
        }

        /// <summary>
        /// Expects something appended first. For example, open, const_offset(4), bit_offset(3),
        /// close gives '{4,b3},' because the comma before '}' is removed.
        /// </summary>
        public void close()
        {
            // remove comma
            if (sb[sb.Length-1] == ',')
                sb.Length--;
            sb.Append('}');
            sb.Append(',');
        }

        public void const_offset(int offset)
        {
            sb.Append(offset.ToString());
            sb.Append(',');
        }

        public void indirect_offset(int specific_value)
        {
            sb.Append('*');
            sb.Append(',');
        }

        /// <summary>
        /// Loop counts end in '$' rather than ',', so close does not strip them: open,
        /// const_loop_count(3), close gives '{3$},'.
        /// </summary>
        public void const_loop_count(int count)
        {
            sb.Append(count.ToString());
            sb.Append('$');
        }

        public void indirect_loop_count(int specific_value)
        {
            sb.Append('*');
            sb.Append('$');
        }

        public void bit_offset(int bit_count)
        {
            sb.Append('b');
            sb.Append(bit_count.ToString());
            sb.Append(',');
        }

        public override string ToString()
        {
            return  sb.ToString();
        }
    }
}
