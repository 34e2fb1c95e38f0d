/*
 * Drives the RCU control-centre panel and the view models that show one ILS channel's readings and
 * limits. Init fetches the RCU driver from the UrbNet service. Closing the panel returns to the
 * shell, releases that driver and clears the child screens, and only then lets the base conductor
 * answer the close request. Each channel view model holds a Narrow and a Wide LimitValueViewModel.
 * Measured values arrive through UpdateValue and limits through UpdateLimit. The SDM, DDM and MAG
 * subclasses each choose which pair of ChannelLimitsData fields they read and write back.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    /// <summary>
    /// MEF creates a new instance for every import because the part is NonShared, so each opened
    /// panel has its own _rcu field and its own Items.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CommonWindowViewModel : Conductor<IScreen>.Collection.AllActive
    {
        private Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used both to report a failed Init and to navigate back to the shell when the panel
        /// closes.
        /// </summary>
        private readonly IWindowManager _windowManager;

        // контроллеры, для получения настроек
        private IRcuDriver _rcu;

        [ImportingConstructor]
        public CommonWindowViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            DisplayName = "Центр управления";
        }

        // запускается при переходе на панель
        public async Task Init(DeviceInfo info)
        {
            // If the service throws, the error is shown and logged and _rcu stays null. Dispose
            // checks for null, so the panel can still close afterwards.
            try
            {
                _rcu = UrbNetService.Instance.GetRcu();
                _logger.Trace("init RCU driver");
            }
            catch (Exception ex)
            {
                _windowManager.ShowError("Ошибка запуска задачи", "Произошла ошибка при запуске\nцентра управления", ex);
                _logger.Error(ex, "Error init RCU control center view");
            }
        }

        /// <summary>
        /// Запрос на закрытие панели
        /// </summary>
        /// <param name="callback"></param>
        public async override void CanClose(Action<bool> callback)
        {
            // Navigation happens before the awaited release, so the shell is shown while the
            // driver is still shutting down. The close callback is passed to the base only after
            // Dispose finishes.
            _windowManager.BackToShell(); // выходим на главную страницу

            // сбрасываем подключение к устройствам, освобождаем ресурсы
            await Dispose();
            base.CanClose(callback);
        }

        // сбрасываем подключения, отключаемся, закрываем
        private async Task Dispose()
        {
            // _rcu is null when Init was never called or failed, and the release is skipped in
            // that case. Child screens are cleared either way.
            if (_rcu != null) await _rcu.DisposeAsync();
            Items.Clear();
        }
    }


    /// <summary>
    /// Base for one antenna channel row. Narrow and Wide share the format string given by the
    /// subclass and an OverflowPercent of 0.2. IsControled reflects the last ChannelLimitsData
    /// received.
    /// </summary>
    public abstract class ILSChannelStreamViewModel : PropertyChangedBase, IHaveDisplayName
    {
        private bool _isUsedNow;
        // доступность редактирования уставок
        private bool _canEdit;
        private string _displayName;
        public int AntNumber { get; set; }

        public LimitValueViewModel Narrow { get; set; }
        public LimitValueViewModel Wide { get; set; }

        protected ILSChannelStreamViewModel(int antNumber, string formatString)
        {
            AntNumber = antNumber;
            Narrow = new LimitValueViewModel()
            {
                LimitFormatString = formatString,
                ValueFormatString = formatString,
                OverflowPercent = 0.2
            };
            Wide = new LimitValueViewModel()
            {
                LimitFormatString = formatString,
                ValueFormatString = formatString,
                OverflowPercent = 0.2
            };
            
            // Editing starts enabled and stays enabled until an owner sets CanEdit otherwise.
            CanEdit = true;
        }

        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                // Setters in this class return early on an equal value, so bound views get
                // PropertyChanged only on a real change.
                if (value.Equals(_canEdit)) return;
                _canEdit = value;
                NotifyOfPropertyChange(() => CanEdit);
            }
        }

        public bool IsControled
        {
            get { return _isUsedNow; }
            set
            {
                if (value.Equals(_isUsedNow)) return;
                _isUsedNow = value;
                NotifyOfPropertyChange(() => IsControled);
            }
        }

        /// <summary>
        /// Forwards both measured values of one reading to the matching LimitValueViewModel. sdm
        /// must not be null, because its members are read directly.
        /// </summary>
        public void UpdateValue(MonDevChannelRtt sdm)
        {
            Narrow.OnNext(sdm.Narrow);
            Wide.OnNext(sdm.Wide);
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        public void SetUnknownValue()
        {
            // The null is cast so that the double? overload of OnNext is chosen, which marks the
            // values unknown without touching the limits. SetUnknownLimits does the opposite
            // through the RttLimits overload.
            Narrow.OnNext((double?)null);
            Wide.OnNext((double?)null);
        }

        public void SetUnknownLimits()
        {
            Narrow.OnNext((RttLimits)null);
            Wide.OnNext((RttLimits)null);
        }

        /// <summary>
        /// Writes the backing field directly and raises the IsControled notification only when the
        /// flag differs, matching what the setter does. Subclasses call this first and then push
        /// their own pair of limits.
        /// </summary>
        public virtual void UpdateLimit(ChannelLimitsData channelLimitsData)
        {
            if (!channelLimitsData.IsControled.Equals(_isUsedNow))
            {
                _isUsedNow = channelLimitsData.IsControled;
                NotifyOfPropertyChange(() => IsControled);
            }
        }

        /// <summary>
        /// Store an edited limit into the caller's ChannelLimitsData, in the field this channel
        /// type owns. The caller keeps that object and decides what to do with it.
        /// </summary>
        public abstract void SetNarrowLimit(ChannelLimitsData currentLimits, RttLimits result);
        public abstract void SetWideLimit(ChannelLimitsData currentLimits, RttLimits result);
    }

    /// <summary>
    /// Reads and writes the SDMNarrow/SDMWide pair and shows values with one decimal and a percent
    /// sign. For example, 12.34 is shown as "12.3 %", with the current culture's decimal separator.
    /// </summary>
    public class SDMChannelStreamViewModel : ILSChannelStreamViewModel
    {
        private readonly IILSDriver2 _ils;


        public SDMChannelStreamViewModel(int antNumber, IILSDriver2 ils) : base(antNumber, "{0:N1} %")
        {
            _ils = ils;
        }


        public override void UpdateLimit(ChannelLimitsData channelLimitsData)
        {
            base.UpdateLimit(channelLimitsData);

            Narrow.OnNext(channelLimitsData.SDMNarrow);
            Wide.OnNext(channelLimitsData.SDMWide);
        }

        public override void SetNarrowLimit(ChannelLimitsData currentLimits, RttLimits result)
        {
            currentLimits.SDMNarrow = result;
        }

        public override void SetWideLimit(ChannelLimitsData currentLimits, RttLimits result)
        {
            currentLimits.SDMWide = result;
        }
    }

    /// <summary>
    /// Same pattern as the SDM model, but using the DDMNarrow/DDMWide pair.
    /// </summary>
    public class DDMChannelStreamViewModel : ILSChannelStreamViewModel
    {
        private readonly IILSDriver2 _ils;

        public DDMChannelStreamViewModel(int antNumber, IILSDriver2 ils) : base(antNumber, "{0:N1}  %")
        {
            _ils = ils;
        }

        public override void UpdateLimit(ChannelLimitsData channelLimitsData)
        {
            base.UpdateLimit(channelLimitsData);

            Narrow.OnNext(channelLimitsData.DDMNarrow);
            Wide.OnNext(channelLimitsData.DDMWide);
        }

        public override void SetNarrowLimit(ChannelLimitsData currentLimits, RttLimits result)
        {
            currentLimits.DDMNarrow = result;
        }

        public override void SetWideLimit(ChannelLimitsData currentLimits, RttLimits result)
        {
            currentLimits.DDMWide = result;
        }
    }

    /// <summary>
    /// Uses the MAGNarrow/MAGWide pair and a format with no unit, so 7.26 is shown as "7.3".
    /// </summary>
    public class MAGChannelStreamViewModel : ILSChannelStreamViewModel
    {
        private readonly IILSDriver2 _ils;

        public MAGChannelStreamViewModel(int antNumber, IILSDriver2 ils) : base(antNumber, "{0:N1}")
        {
            _ils = ils;
        }

        public override void UpdateLimit(ChannelLimitsData channelLimitsData)
        {
            base.UpdateLimit(channelLimitsData);

            Narrow.OnNext(channelLimitsData.MAGNarrow);
            Wide.OnNext(channelLimitsData.MAGWide);
        }

        public override void SetNarrowLimit(ChannelLimitsData currentLimits, RttLimits result)
        {
            currentLimits.MAGNarrow = result;
        }

        public override void SetWideLimit(ChannelLimitsData currentLimits, RttLimits result)
        {
            currentLimits.MAGWide = result;
        }
    }
}
