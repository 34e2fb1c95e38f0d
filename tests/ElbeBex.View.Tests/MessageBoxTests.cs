/*
 * Exercises the message-box helpers called on IWindowManager through a window manager that answers
 * each dialog itself. The tests can then check which value each helper returns for a pressed or
 * dismissed box, and what the shown view model carries. AnsweringWindowManager keeps the last
 * MessageBoxViewModel it was handed and looks for the button whose text equals the one it was
 * built with. When it finds one it calls Select on it and reports true; otherwise it reports false
 * without selecting anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using ElbeBex.View;
using Xunit;

namespace ElbeBex.View.Tests
{
    public class MessageBoxTests
    {
        /// <summary>Answers each dialog by pressing the button whose text it is given, or closes it without one.</summary>
        private class AnsweringWindowManager : IWindowManager
        {
            private readonly string _press;

            public AnsweringWindowManager(string press)
            {
                _press = press;
            }

            public MessageBoxViewModel Shown { get; private set; }

            public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
                // The cast throws for any root model other than a MessageBoxViewModel, so the
                // helpers must hand that type to ShowDialog.
                Shown = (MessageBoxViewModel)rootModel;
                var button = Shown.Buttons.FirstOrDefault(a => a.Text == _press);
                // No button has the given text: nothing is selected and the dialog reports false,
                // which is how a box closed without an answer is modelled.
                if (button == null)
                    return false;
                Shown.Select(button);
                return true;
            }

            public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public void Answers_map_to_the_pressed_button_and_a_dismissed_box_gives_no_answer()
        {
            Assert.True(new AnsweringWindowManager("Да").AskUserYesNo("c", "m"));
            Assert.False(new AnsweringWindowManager("Нет").AskUserYesNo("c", "m"));
            // A null press matches no button, so the Ok/Cancel helper yields false, the same value
            // as a refused box.
            Assert.False(new AnsweringWindowManager(null).AskUserOkCancel("c", "m"));

            Assert.Equal(DayOfWeek.Friday, new AnsweringWindowManager("fri").ShowMessageBox("c", "m", MessageBoxIconType.Question,
                new MessageBoxButton<DayOfWeek>("mon", DayOfWeek.Monday), new MessageBoxButton<DayOfWeek>("fri", DayOfWeek.Friday)));
            // With no button pressed, this overload returns null rather than the true or false
            // carried by either button.
            Assert.Null(new AnsweringWindowManager(null).ShowMessageBox("c", "m", MessageBoxIconType.Question, null,
                new MessageBoxButton("file", true), new MessageBoxButton("device", false)));
        }

        [Fact]
        public void Error_shows_the_exception_message_as_additional_information()
        {
            var manager = new AnsweringWindowManager("ОК");
            manager.ShowError("Ошибка", "Не удалось", new InvalidOperationException("boom"));

            Assert.Equal("Ошибка", manager.Shown.DisplayName);
            Assert.Equal(MessageBoxIconType.Error, manager.Shown.IconType);
            // Details is a fixed prefix, a platform newline and the exception's Message, so the
            // expected text uses Environment.NewLine to match on any OS.
            Assert.Equal("Дополнительная информация:" + Environment.NewLine + "boom", manager.Shown.Details);
        }
    }
}
