/*
 * Defines one editable entry of a word list: a delay text box and a word editor with address
 * selection, both bound to the entry's own SArincSingleWordWithDelay. Clicking close bubbles a
 * RemoveWordWithDelayEvent carrying the entry, which ArincBlockWordViewModel handles by removing
 * it. A WordChangedEvent writes the editor's word back into WordWithDelay again.
 */
using System;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class RemoveWordWithDelayEvent
    {
        public RemoveWordWithDelayEvent(WordWithDelayViewModel word)
        {
            Word = word;
        }

        public WordWithDelayViewModel Word { get; }
    }

    public class WordWithDelayViewModel : ControlsGroupWithClosingViewModel, IEventHanlde<WordChangedEvent>
    {
        private readonly ArincWordViewModel<SArincSingleWordWithDelay> _word;
        private readonly TextBoxViewModel<SArincSingleWordWithDelay> _delay;

        public WordWithDelayViewModel(iDeviceLibrary lib)
        {
            WordWithDelay = new SArincSingleWordWithDelay(lib);
            DisplayName = null;

            OnCloseClick.Subscribe(_ => Buble(new RemoveWordWithDelayEvent(this)));

            _delay = new TextBoxViewModel<SArincSingleWordWithDelay>(
                a => a.DelayItemProxyType().Title,
                a => a.Delay.ToString(),
                (s, a) =>
                {
                    long result;
                    // Text that doesn't parse as a long leaves Delay unchanged. With
                    // NumberStyles.Any and a default NumberFormatInfo, "1,000" parses as 1000.
                    if (long.TryParse(s, NumberStyles.Any, new NumberFormatInfo(), out result))
                        a.Delay = result;
                });

            // Writing and then updating echoes the stored value back, so rejected text is replaced
            // by the previous delay.
            _delay.OnChanged.Subscribe(_ =>
            {
                _delay.WriteChanges(WordWithDelay);
                _delay.Update(WordWithDelay);
            });

            _delay.Update(WordWithDelay);

            ActivateItem(_delay);

            _word = new ArincWordWithAddressSelectionViewModel<SArincSingleWordWithDelay>(lib, a => a.Word,
                (word, a) =>
                {
                    a.Word.Address = word.Address;
                    a.Word.Data = word.Data;
                });

            _word.WriteChanges(WordWithDelay);
            ActivateItem(_word);
        }

        public SArincSingleWordWithDelay WordWithDelay { get; }

        public void Hanlde(WordChangedEvent message)
        {
            //Выполняем синхронизацию слова
            _word.WriteChanges(WordWithDelay);
        }
    }
}
