/*
 * Fails null, empty and whitespace-only strings and passes any other string; a non-string value
 * throws on the cast.
 */
namespace ElbeBex.View
{
    public class NotEmptyStringValidator : IValidator
    {
        public string IsValid(object value)
        {
            if (!string.IsNullOrWhiteSpace((string)value))
            {
                return null;
            }
            return "Не может быть пустой строкой";
        }
    }
}
