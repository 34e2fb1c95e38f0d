/*
 * Holds the behaviour shared by the received ILS word view models. Each subclass passes in a title
 * function and a getter that extracts its own word package. In the constructor the subclass's
 * fields are activated first, then three shared timing and count fields, and then every item that
 * supports it is made read-only. Updates arrive either as a group package or, through the channel
 * getter, as a whole IlsPackage. Both paths set IsExist from the interval statistics before the
 * group base refreshes the fields. UpdateIcon turns the same statistic into a red or green
 * presence icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using Net.Services.Mds;

namespace ElbeBex.Mds.ILS.ReceivWords
{
    public abstract class WordBaseViewModel<T> : ControlsGroupViewModel<PackageForGroupUpdateIls,
        PackageForWordUpdate<T>>, IUpdatable<IlsPackage>
    {
        /// <summary>
        /// Maps a whole IlsPackage to this group's package. It is never null after construction
        /// because a null argument is replaced.
        /// </summary>
        private readonly Func<IlsPackage, PackageForGroupUpdateIls> _channelGetter;
        /// <summary>
        /// Backing field for IsExist. It defaults to false, the same value the constructor assigns.
        /// </summary>
        private bool _isExist;
        private string _basicData;
        /// <summary>
        /// This is true when the word's interval statistics report presence (Exist not zero).
        /// Assigning the current value raises no change notification.
        /// </summary>
        public bool IsExist
        {
            get { return _isExist; }
            set
            {
                if (value == _isExist)
                {
                    return;
                }
                _isExist = value;
                NotifyOfPropertyChange(() => IsExist);
            }
        }

        /// <summary>
        /// title and getter go straight to the group base. Init runs last, so a subclass's
        /// GetWordFields executes before that subclass's own constructor body.
        /// </summary>
        protected WordBaseViewModel(Func<PackageForGroupUpdateIls, string> title, 
            Func<PackageForGroupUpdateIls, PackageForWordUpdate<T>> getter, 
            Func<IlsPackage, PackageForGroupUpdateIls> channelGetter = null)
            : base(title, getter)
        {
            // _isExist is already false, so this assignment returns early and raises no
            // notification.
            IsExist = false;
            // The default getter returns null, which makes Update(IlsPackage) return early.
            _channelGetter = channelGetter ?? ((IlsPackage channels) => null);
            Init();
        }

        private void Init()
        {
            // The subclass's fields are activated first, so they appear above the shared fields
            // added below.
            foreach (var show in GetWordFields())
            {
                ActivateItem(show);
            }
            // The last interval is taken as milliseconds and shown in the short "g" TimeSpan
            // format, e.g. 1500 gives "0:00:01.5".
            ActivateItem(new TextBoxViewModel<PackageForWordUpdate<T>>(_ => "Интервал",
                                                                   a => TimeSpan.FromMilliseconds(
                                                                            a.IntervalStatistics.LastValue).ToString
                                                                            ("g")));
            // The minimum and maximum intervals are converted the same way as the last interval.
            ActivateItem(new TextBoxTwoValuesViewModel<PackageForWordUpdate<T>>(_ => "Интервал (мин./макс.)",
                                                                            a => new[]
                                                                                 {
                                                                                     TimeSpan.FromMilliseconds(
                                                                                         a.IntervalStatistics.MinValue).
                                                                                         ToString("g"),
                                                                                     TimeSpan.FromMilliseconds(
                                                                                         a.IntervalStatistics.MaxValue).
                                                                                         ToString("g")
                                                                                 }));
            // The transfer counts are shown as plain integers, output count first.
            ActivateItem(new TextBoxTwoValuesViewModel<PackageForWordUpdate<T>>(_ => "Отправлено/Принято",
                                                                            a => new[]
                                                                                 {
                                                                                     a.TransferStatistic.NumberOutput.ToString
                                                                                                                  (),
                                                                                     a.TransferStatistic.NumberInput.ToString
                                                                                                                  ()
                                                                                 }));

            // Items that do not implement ICanReadOnly become null in the projection and are
            // skipped, so only those that do are set read-only.
            foreach (var ch in Items.Select(a => a as ICanReadOnly).IgnoreNulls())
                ch.IsReadOnly = true;
        }

        protected abstract IEnumerable<IScreen> GetWordFields();

        /// <summary>
        /// Any non-zero Exist counts as present. Only zero gives the red "absent" icon and clears
        /// IsExist.
        /// </summary>
        protected override void UpdateIcon(PackageForWordUpdate<T> value)
        {
            if (value.IntervalStatistics.Exist == 0)
            {
                Icon.IconBrush = System.Windows.Media.Brushes.Red;
                Icon.IconName = "close_circle_outline";
                Icon.DisplayName = "Отсутствует";
                IsExist = false;
                return;
            }
            Icon.IconBrush = System.Windows.Media.Brushes.Green;
            Icon.IconName = "check_circle_outline";
            Icon.DisplayName = "Присутствует";
            IsExist = true;
        }

        /// <summary>
        /// A one-line summary of the word. Subclasses set it in their Update before calling this
        /// class's Update, and setting an equal string raises no notification.
        /// </summary>
        public string BasicData
        {
            get { return _basicData; }
            set
            {
                if (value == _basicData)
                {
                    return;
                }
                _basicData = value;
                NotifyOfPropertyChange(() => BasicData);
            }
        }

        /// <summary>Обновляет данные</summary>
        public override void Update(PackageForGroupUpdateIls pack)
        {
            var word = Getter(pack);
            // IsExist is set here as well as in UpdateIcon, so the flag is correct even on this
            // update path.
            IsExist = word.IntervalStatistics.Exist != 0;
            base.Update(pack);
        }

        /// <summary>
        /// Converts a whole IlsPackage to this group's package and ignores it when the channel
        /// getter yields null.
        /// </summary>
        public void Update(IlsPackage value)
        {
            var d = _channelGetter(value);
            if (d == null)
            {
                return;
            }
            IsExist = Getter(d).IntervalStatistics.Exist != 0;
            // This is a virtual call, so the subclass override runs: it sets BasicData and then
            // returns to the Update above, which assigns IsExist again with the same value and no
            // notification.
            Update(d);
        }

        public void WriteChanges(IlsPackage value)
        {
        }
    }
}
