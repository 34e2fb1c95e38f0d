/*
 * Edit panel for outgoing word 033, the tuning frequency. It offers a frequency combo box with up
 * and down buttons, plus combo boxes for SSM, work mode and landing gear. The work-mode box drives
 * the frequency box, because the list of available frequencies depends on the mode. Every
 * selection refreshes the word fields. The WorkModeChanged type carries a mode, and Hanlde passes
 * such messages on to the child view models only.
 */
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds.VOR.SendWords;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;

namespace ElbeBex.Mds.ILS.SendWords
{
    public class Word033ViewModel : WordBaseViewModel<BArincWord033>
    {
        public Word033ViewModel(IMds driver, iDeviceLibrary lib, bool isEmptyDisplayName = false)
            : base(new ArincWord033(lib), driver, lib)
        {
            DisplayName = isEmptyDisplayName ? null : DisplayName + "Частота настройки";
        }

        protected override IEnumerable<IScreen> GetWordFields()
        {
            var res = new List<IScreen>();

            var freq = new WordFreqComboBoxViewModel();
            // The frequency box is activated as a child but, unlike the other three boxes, is not
            // put in the returned list.
            ActivateItem(freq);
            freq.OnSelected.Subscribe(_ => { UpdateWordFields(); });
            // Picks the first frequency for the initial mode; if the list is empty, the selection
            // is null.
            freq.SelectedItem = freq.Items.FirstOrDefault();
            // Up and down step the frequency through ArincWord033's own methods, directly on the
            // word.
            freq.OnUpClick.Subscribe(_ => { 
                ((ArincWord033)Word).IncrementFrequency(); 
            });
            freq.OnDownClick.Subscribe(_ => {
                ((ArincWord033)Word).DecrementFrequency();
            });


            var ssm = new ComboBoxViewModel<IArincWord<BArincWord033>>(a => a.Word.SsmItemProxyType().Title,
                a => (int)a.Word.Ssm, (s, a) =>
                {
                    a.Word.Ssm = (ESsmBCDEnum)s;
                });
            // Only SSM keys 0 and 2 are offered, labelled Работа for 0 and Контроль for 2; every
            // other key of the bitfield is left out.
            ssm.Items.AddRange(InstanceAdapter.GetBitfieldKeyValue(Word.Word.SsmGetInstance())
                                                 .Where(a => a.Key == 0 || a.Key == 2).Select(a => new ComboBoxItemViewModel
                 {
                     DisplayName = a.Key == 0 ? "Работа" : "Контроль",
                     Tag = a.Key
                 }));
            ssm.OnSelected.Subscribe(_ => { UpdateWordFields(); });
            res.Add(ssm);


            var workMode = new ComboBoxViewModel<IArincWord<BArincWord033>>(a => a.Word.WorkModeItemProxyType().Title,
                a => (int)a.Word.WorkMode, (s, a) =>
                {
                    a.Word.WorkMode = (EIlsWorkModeEnum)s;
                });
            // Every work-mode key of the bitfield is offered, labelled with its bitfield text.
            workMode.Items.AddRange(InstanceAdapter.GetBitfieldKeyValue(Word.Word.WorkModeGetInstance()).Select(a => new ComboBoxItemViewModel
            {
                DisplayName = a.Value,
                Tag = a.Key
            }));
            // The frequency list is refilled for the new mode before the word fields are
            // refreshed, so the refresh sees the new list.
            workMode.OnSelected.Subscribe(a =>
            {
                freq.UpdateWordMode((EIlsWorkModeEnum)a.Tag);
                UpdateWordFields();
            });
            res.Add(workMode);

            var removeGear = new ComboBoxViewModel<IArincWord<BArincWord033>>(a => a.Word.LandingGearItemProxyType().Title,
                a => (int)a.Word.LandingGear, (s, a) =>
                {
                    a.Word.LandingGear = (ELandingGearEnum)s;
                });
            // Landing-gear keys are listed in full, like the work modes.
            removeGear.Items.AddRange(InstanceAdapter.GetBitfieldKeyValue(Word.Word.LandingGearGetInstance()).Select(a => new ComboBoxItemViewModel
            {
                DisplayName = a.Value,
                Tag = a.Key
            }));
            removeGear.OnSelected.Subscribe(_ => { UpdateWordFields(); });
            res.Add(removeGear);
            return res;
        }

        /// <summary>
        /// Passes WorkModeChanged down to the child view models only.
        /// </summary>
        public void Hanlde(WorkModeChanged message)
        {
            TunnelOnlyChilds(message);
        }
    }

    /// <summary>
    /// Immutable message carrying a work mode of word 033.
    /// </summary>
    public class WorkModeChanged
    {
        public WorkModeChanged(EIlsWorkModeEnum mode)
        {
            Mode = mode;
        }

        public EIlsWorkModeEnum Mode { get; }
    }
}
