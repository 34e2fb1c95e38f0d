/*
 * Word view model whose label can be picked from a list. Address items are built from key/value
 * pairs, with the display text from the value and the key stored in the tag. An item counts as
 * selected when its tag equals the current word's address. Picking a different address builds a
 * new word for that address and pushes it through InternalUpdate, replacing the word being edited.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.Mds;
using Net.Services.ASCD;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class ArincWordWithAddressSelectionViewModel<T> : ArincWordViewModel<T>
    {
        /// <summary>
        /// Starts from the custom word at address 0; the word read through the getter replaces it
        /// on the first update.
        /// </summary>
        public ArincWordWithAddressSelectionViewModel(iDeviceLibrary lib, System.Func<T, BArincWordCustom> getter,
            System.Action<BArincWordCustom, T> setter)
            : base(0, lib, getter, setter)
        {
        }

        /// <summary>The label of the word being edited.</summary>
        public long Address => CurrentValue?.Address ?? 0;

        private bool IsSelectedAddress(ComboBoxItemViewModel a)
        {
            // The tag must hold a boxed long, as CreateAddressItem stores it; a tag of any other
            // type makes the unboxing cast throw InvalidCastException.
            return (long)a.Tag == this.Address;
        }

        private void OnAddressSelected(ComboBoxItemViewModel a, iDeviceLibrary lib)
        {
            var address = (long)a.Tag;
            // Reselecting the current address returns early, so the word being edited is not
            // rebuilt and its other contents are kept.
            if (address == this.Address)
            {
                return;
            }

            // The address is narrowed to int before widening back to long, so only its low 32 bits
            // reach the new word; label 5 stays 5.
            InternalUpdate(new ArincWord((long)(int)address, lib));
        }

        private static ComboBoxItemViewModel CreateAddressItem(KeyValuePair<long, string> a)
        {
            return new ComboBoxItemViewModel
            {
                DisplayName = a.Value,
                Tag         = a.Key
            };
        }
    }
}
