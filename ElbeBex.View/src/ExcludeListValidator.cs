/*
 * Rejects a value equal to any item of a list and returns text that names every item on its own
 * line; otherwise returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElbeBex.View
{
    public class ExcludeListValidator<T> : IValidator
    {
        private readonly IEnumerable<T> _items;

        public ExcludeListValidator(IEnumerable<T> items)
        {
            _items = items;
        }

        public string IsValid(object value)
        {
            // The list is enumerated on each call, so later changes to a live collection count.
            // Equality uses each item's Equals, so a boxed long 5 does not match an int item 5.
            if (_items.Any(t => t.Equals(value)))
            {
                var sb = new StringBuilder("Не должно совпадать с\n");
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
