/*
 * Checks that validators registered with Validate run when the view model is indexed by property
 * name, that HasErrors and HasNoErrors follow the result, and that OnHasErrorsChanged publishes
 * each flip. It also checks the messages of the string-to-long validator for empty input, text
 * that is not a number and the lower bound.
 */
using System;
using System.Collections.Generic;
using ElbeBex.View;
using Xunit;

namespace ElbeBex.View.Tests
{
    public class ValidationTests
    {
        private class Editor : SceenWithValidation
        {
            public Editor()
            {
                // With isOtherNumberSystem the validator accepts prefixed text: 0x65 reads as 101
                // and 0b101 reads as 5 in the test below.
                Validate(() => Value, Validators.StrIsLong(0, 100, isOtherNumberSystem: true));
            }

            public string Value { get; set; }
        }

        [Fact]
        public void Indexer_runs_the_property_validators_and_tracks_HasErrors()
        {
            var editor = new Editor();
            var changes = new List<bool>();
            editor.OnHasErrorsChanged.Subscribe(changes.Add);

            // 0x65 is 101, one over the upper bound of 100, so the indexer returns the upper-bound
            // message.
            editor.Value = "0x65";
            Assert.Equal("Значение должно быть <= 100", editor["Value"]);
            Assert.True(editor.HasErrors);

            editor.Value = "0b101";
            Assert.Null(editor["Value"]);
            Assert.True(editor.HasNoErrors);
            // A property with no registered validator gives null, not an error.
            Assert.Null(editor["Other"]);
            // The subscription saw errors appear with 0x65 and clear with 0b101, and nothing else.
            Assert.Equal(new[] { true, false }, changes);
        }

        [Fact]
        public void Long_validator_rejects_empty_and_non_numbers_and_checks_the_lower_bound()
        {
            var validator = Validators.StrIsLong(-5, 5);
            Assert.NotNull(validator.IsValid(null));
            Assert.NotNull(validator.IsValid(""));
            // Without isOtherNumberSystem, a hex prefix is not a number, so the parse message
            // comes back instead of a range check.
            Assert.Equal("Должно быть целым числом", validator.IsValid("0x1"));
            Assert.Equal("Значение должно быть >= -5", validator.IsValid("-6"));
            Assert.Null(validator.IsValid("5"));
        }
    }
}
