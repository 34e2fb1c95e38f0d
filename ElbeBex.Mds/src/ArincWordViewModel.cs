/*
 * Shows one data word as a group of editable controls. Each plain field gets a text box and each
 * field with an enum list gets a combo box. Every control looks its field up by name, ignoring
 * case, in the current ArincWord. When Update supplies a word, the controls are rebuilt only if
 * its address differs from the current one; otherwise they are only refreshed. WriteChanges has
 * each control write into the current word, then passes a fresh custom word carrying the resulting
 * bits to the setter. Any edit bubbles a WordChangedEvent up.
 */
using CommonKit;
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;

namespace ElbeBex.Mds;

public class ArincWordViewModel<T> : ControlsGroupViewModel<T, ArincWord>
{
    public ArincWordViewModel(int address, iDeviceLibrary lib, Func<T, BArincWordCustom> getter, Action<BArincWordCustom, T> setter) : base(null, f => new ArincWord(getter(f), lib),
        (a, f) =>
        {
            // A new custom word is built and only the bitfield value is copied into it, so the
            // setter never receives the edited word's own instance; if the word or its instance is
            // null, the new word is passed on as constructed.
            var instance = new BArincWordCustom(lib);
            if (a?.Instance != null)
                instance.GetInstance().BitfieldValue = a.Instance.BitfieldValue;
            setter(instance, f);
        })
    {
        // CurrentValue is still null here, so the address check in InternalUpdate passes and the
        // field controls are created from a word built for this address.
        InternalUpdate(new ArincWord(address, lib));
    }

    /// <summary>
    /// Fields are looked up by name on every read and write rather than captured, so a control
    /// keeps working after CurrentValue is replaced by another word with the same address.
    /// </summary>
    private void CreateFields(IEnumerable<Field> fields)
    {
        foreach (var field in fields)
            if (field.AssocEnum == null)
            {
                var item = new TextBoxViewModel<ArincWord>(a => a.Items.FirstOrDefault(f => string.Equals(f.Name, field.Name,
                    StringComparison.OrdinalIgnoreCase))?.Title, a =>
                {
                    var found = a.Items.FirstOrDefault(f => string.Equals(f.Name, field.Name, StringComparison.OrdinalIgnoreCase));
                    return found?.Value.ToString();
                }, (value, a) =>
                {
                    var curField = a.Items.FirstOrDefault(f =>
                        string.Equals(f.Name, field.Name, StringComparison.OrdinalIgnoreCase));
                    // If the current word has no field with this name, the typed value is dropped.
                    if (curField != null) curField.Value = GetLongValue(value, custom => curField.Value);
                });
                item.OnChanged.Subscribe(_ =>
                {
                    Buble(new WordChangedEvent());
                });
                ActivateItem(item);
            }
            else
            {
                var item = new ComboBoxViewModel<ArincWord>(a =>
                        a.Items.FirstOrDefault(f => string.Equals(f.Name, field.Name, StringComparison.OrdinalIgnoreCase))?.Title,
                    a =>
                    {
                        var found = a.Items.FirstOrDefault(f =>
                            string.Equals(f.Name, field.Name, StringComparison.OrdinalIgnoreCase));
                        // A missing field reads as 0.
                        return (int?) found?.Value ?? 0;
                    },
                    (value, a) =>
                    {
                        var found = a.Items.FirstOrDefault(f =>
                            string.Equals(f.Name, field.Name, StringComparison.OrdinalIgnoreCase));
                        if (found != null) found.Value = value;
                    });

                item.Items.AddRange(field.AssocEnum.Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = a.Value,
                    Tag = a.Key
                }));

                // The initial selection comes from the field of the word passed in; if no enum key
                // matches, nothing is selected.
                item.SelectedItem = item.Items.FirstOrDefault(a => (int) a.Tag == field.Value);
                item.OnSelected.Subscribe(_ =>
                {
                    Buble(new WordChangedEvent());
                }
                );
                ActivateItem(item);
            }
    }

    public long Address => CurrentValue.Address;
    public long Data => CurrentValue.Data;

    public override void WriteChanges(T value)
    {
        // Each control writes into CurrentValue first and is then refreshed from it, so it shows
        // the value as actually stored before the setter runs.
        foreach (var updatable in Items.Select(a => a as IUpdatable<ArincWord>).IgnoreNulls())
        {
            updatable.WriteChanges(CurrentValue);
            updatable.Update(CurrentValue);
        }

        Setter?.Invoke(CurrentValue, value);
    }

    public override void Update(T value)
    {
        InternalUpdate(Getter(value));
    }

    protected void InternalUpdate(ArincWord word)
    {
        DisplayName = word.Title;

        // A different address means a different field layout. For example, going from address 0x10
        // to 0x20 removes the old controls and builds new ones, while another word at 0x10 keeps
        // the existing controls.
        if (CurrentValue?.Address != word.Address)
        {
            // Only field controls are removed, and ToList snapshots them so Items is not changed
            // while it is being enumerated.
            foreach (var item in Items.Where(a => a is IUpdatable<ArincWord>).ToList()) Items.Remove(item);

            CreateFields(word.Items);
        }

        CurrentValue = word;
        // The refresh runs after CurrentValue is assigned, so every control reads the new word.
        foreach (var updatable in Items.Select(a => a as IUpdatable<ArincWord>).IgnoreNulls()) updatable.Update(CurrentValue);
    }
}
