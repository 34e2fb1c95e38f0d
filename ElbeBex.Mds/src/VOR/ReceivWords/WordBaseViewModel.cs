/*
 * Shows one received word as a read-only group of controls: its own fields plus the last and
 * min/max receive interval and sent/received counts, with a presence indicator. The word is read
 * out of a group package with the base class getter. It can also come from a whole VorPackage when
 * a channel getter was supplied. IsExist and the icon both follow IntervalStatistics.Exist, where
 * zero means absent. WriteChanges does nothing, so data only flows from the package into the view.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using Net.Services.Mds;
using System.Windows.Media;

namespace ElbeBex.Mds.VOR.ReceivWords
{
    /// <summary>
    /// T is the word's payload type carried inside PackageForWordUpdate; the base class turns a
    /// group package into that word through the getter passed to the constructor.
    /// </summary>
    public abstract class WordBaseViewModel<T> : ControlsGroupViewModel<PackageForGroupUpdateVor, PackageForWordUpdate<T>>, IUpdatable<VorPackage>
    {
        /// <summary>
        /// Picks the group package for this word out of a full VorPackage; when none was passed the
        /// default returns null, so Update(VorPackage) ignores every package.
        /// </summary>
        private readonly Func<VorPackage, PackageForGroupUpdateVor> _channelGetter;

        /// <summary>
        /// Supplies the word-specific controls, which are placed before the shared interval and
        /// counter controls.
        /// </summary>
        protected abstract System.Collections.Generic.IEnumerable<IScreen> GetWordFields();

        /// <summary> Условие отображения основных данных </summary>
        private bool _isExist;

        /// <summary> Основная информация </summary>
        private string _basicData;

        protected WordBaseViewModel(Func<PackageForGroupUpdateVor, string> title, Func<PackageForGroupUpdateVor, PackageForWordUpdate<T>> getter, Func<VorPackage, PackageForGroupUpdateVor> channelGetter = null) : base(title, getter)
        {
            // Init runs from the base constructor chain, so a derived GetWordFields executes
            // before the derived constructor body and must not rely on fields that body sets.
            IsExist = false;
            Init();

            _channelGetter = channelGetter ?? (channels => null);
        }

        private void Init()
        {
            foreach (var field in GetWordFields())
                ActivateItem(field);

            // Intervals are milliseconds shown in TimeSpan general short format, for example 1500
            // becomes 0:00:01.5 with the current culture's decimal separator.
            ActivateItem(new TextBoxViewModel<PackageForWordUpdate<T>>(
                _ => "Интервал, мс",
                a => TimeSpan.FromMilliseconds(a.IntervalStatistics.LastValue).ToString("g")));

            ActivateItem(new TextBoxTwoValuesViewModel<PackageForWordUpdate<T>>(
                _ => "Интервал (мин./макс.), мс",
                a => new[] { TimeSpan.FromMilliseconds(a.IntervalStatistics.MinValue).ToString("g"), TimeSpan.FromMilliseconds(a.IntervalStatistics.MaxValue).ToString("g") }));

            ActivateItem(new TextBoxTwoValuesViewModel<PackageForWordUpdate<T>>(
                _ => "Отправлено/Принято",
                a => new[] { a.TransferStatistic.NumberOutput.ToString(), a.TransferStatistic.NumberInput.ToString() }));

            //Устанавливаем для этого слова IsReadOnly= true
            foreach (var ch in Items.Select(a => a as ICanReadOnly).IgnoreNulls())
                ch.IsReadOnly = true;
        }

        public bool IsExist
        {
            get { return _isExist; }
            set
            {
                if (value == _isExist) return;
                _isExist = value;
                NotifyOfPropertyChange(() => IsExist);
            }
        }

        public string BasicData
        {
            get { return _basicData; }
            set
            {
                if (value == _basicData) return;
                _basicData = value;
                NotifyOfPropertyChange(() => BasicData);
            }
        }

        /// <summary>
        /// A zero Exist gives a red cross marked absent; any other value, including negative, gives
        /// a green check marked present.
        /// </summary>
        protected override void UpdateIcon(PackageForWordUpdate<T> value)
        {
            if (value.IntervalStatistics.Exist == 0)
            {
                Icon.IconBrush = Brushes.Red;
                Icon.IconName = "close_circle_outline";
                Icon.DisplayName = "Отсутствуют";
                IsExist = false;
            }
            else
            {
                Icon.IconBrush = Brushes.Green;
                Icon.IconName = "check_circle_outline";
                Icon.DisplayName = "Присутствуют";
                IsExist = true;
            }
        }

        public override void Update(PackageForGroupUpdateVor pack)
        {
            var word = Getter(pack);
            IsExist = word.IntervalStatistics.Exist != 0;
            base.Update(pack);
        }

        /// <summary>
        /// Does nothing when no channel getter was given or it returns null for this package;
        /// otherwise it forwards to the group Update.
        /// </summary>
        public void Update(VorPackage value)
        {
            var ch = _channelGetter(value);
            if (ch == null)
                return;

            IsExist = (Getter(ch)).IntervalStatistics.Exist != 0;
            Update(ch);
        }

        public void WriteChanges(VorPackage value)
        {
        }
    }

    #region Some views
    public class Word005View : ControlsGroupView
    {
    }
    #endregion

}
