/*
 * Limits string length: null passes, and a string passes when its length is at most the limit, so
 * with a limit of 5 "hello" passes and "hello!" fails.
 */
namespace ElbeBex.View
{
    public class LimitStringValidator : IValidator
    {
        private readonly int _maxLength;

        public LimitStringValidator(int maxLength)
        {
            _maxLength = maxLength;
        }

        public string IsValid(object value)
        {
            if (value == null)
            {
                return null;
            }
            // A non-null value that is not a string throws on this cast.
            if (((string)value).Length <= _maxLength)
            {
                return null;
            }
            return $"Не должно превышать {_maxLength} символов";
        }
    }
}
