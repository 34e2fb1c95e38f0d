/*
 * Passes any non-null value and returns the empty-value error text for null.
 */
namespace ElbeBex.View
{
    public class NotNullValidator : IValidator
    {
        public string IsValid(object value)
        {
            if (value != null)
            {
                return null;
            }

            return "Не может быть пустым";
        }
    }
}
