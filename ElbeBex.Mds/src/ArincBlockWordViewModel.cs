/*
 * Keeps an editable list of words with delays for a block command. The button creates a
 * WordWithDelayViewModel child on each click. A RemoveWordWithDelayEvent takes its entry out of
 * Items. WriteChanges copies every child's delay, address and data into the command's NextWords,
 * in item order.
 */
using System;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class ArincBlockWordViewModel : ControlsGroupViewModel, IUpdatable<SArincBlockCommand>, IEventHanlde<RemoveWordWithDelayEvent>
    {
        private readonly ButtonViewModel _button;

        public ArincBlockWordViewModel(iDeviceLibrary lib)
        {
            DisplayName = null;

            _button = new ButtonViewModel {DisplayName = "Добавить слово"};

            ActivateItem(_button);
            _button.OnClick.Subscribe(_ =>
            {
                ActivateItem(new WordWithDelayViewModel(lib));
            });
        }

        public void Hanlde(RemoveWordWithDelayEvent message)
        {
            Items.Remove(message.Word);
        }

        public void Update(SArincBlockCommand value)
        {
        }

        public void WriteChanges(SArincBlockCommand value)
        {
            // The cast yields null for items that are not word entries, such as the add button,
            // and those nulls are dropped. Setting NextWords.Length to the child count first keeps
            // the indexed writes below in range.
            var children = Items.Select(a => a as WordWithDelayViewModel).IgnoreNulls().ToArray();
            value.NextWords.Length = children.Length;
            
            for (var i = 0; i < children.Length; i++)
            {
                value.NextWords[i].Delay = children[i].WordWithDelay.Delay;
                value.NextWords[i].Word.Address = children[i].WordWithDelay.Word.Address;
                value.NextWords[i].Word.Data = children[i].WordWithDelay.Word.Data;
            }
        }
    }
}
