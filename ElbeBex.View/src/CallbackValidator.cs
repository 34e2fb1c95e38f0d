/*
 * Adapts a function to IValidator: each IsValid call is passed straight to it, and its string or
 * null is the result.
 */
using System;

namespace ElbeBex.View
{
    public class CallbackValidator : IValidator
    {
        private readonly Func<object, string> _validator;

        public CallbackValidator(Func<object, string> validator)
        {
            _validator = validator;
        }

        public string IsValid(object value)
        {
            return _validator(value);
        }
    }
}
