/*
 * Accepts a value only when it equals an item of the list, otherwise returns text listing every
 * allowed item; an empty list rejects every value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElbeBex.View
{
    public class OneOfListValidator<T> : IValidator
    {
        private readonly IEnumerable<T> _items;

        public OneOfListValidator(IEnumerable<T> items)
        {
            _items = items;
        }

        public string IsValid(object value)
        {
            // The comparison uses each item's Equals against the boxed value, and the list is
            // enumerated again on every call.
            if (!_items.Any(a => a.Equals(value)))
            {
                var sb = new StringBuilder("Должно созпадать с одним из следующих значений:\n");
                foreach (var i in _items)
                {
                    sb.Append(" - '").Append(i).AppendLine("'");
                }
                return sb.ToString();
            }
            return null;
        }
    }
}
