/*
 * Extends a grid view model with view options and group-edit dialogs for cells that hold limits or
 * gains. UpdateMenu builds a View submenu and two context menu entries. ContextMenuOpening counts
 * the selected cells of each kind and relabels or hides those entries. Choosing an entry opens a
 * modal group editor with data updates paused. The three visibility flags are pushed to every
 * limited-value column when set, and are saved to and restored from the profile after the base
 * grid's own settings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using CommonKit.Configuration;
using NLog;
using ElbeBex.Core;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Derived classes supply ApplySettings and RollbackSettings, which are handed to the gain
    /// editor dialog as callbacks.
    /// </summary>
    public abstract class ExtendedGridWithLimitedValuesViewModel<TRtt, TCfg> : ExtendedGridViewModel<TRtt, TCfg>
    {
        private bool _isValueTextVisible = true;
        private bool _isSliderVisible = true;
        private bool _isLimitTextVisible;
        /// <summary>
        /// Kept in fields so ContextMenuOpening can change their label and visibility each time the
        /// menu opens.
        /// </summary>
        private CallbackMenuItem _autolimitsContextMenu;
        private CallbackMenuItem _autogainContextMenu;

        protected abstract Task RollbackSettings();

        protected abstract Task ApplySettings();

        protected ExtendedGridWithLimitedValuesViewModel(string profileKey)
            : base(profileKey)
        {
        }

        /// <summary>
        /// Each checkable item reads and writes one visibility property, so ticking it goes through
        /// the setter and updates the columns.
        /// </summary>
        protected override void UpdateMenu()
        {
            base.UpdateMenu();
            Menu.Add(ViewTypeMenu = new MenuItem(RS.ExtendedGridWithLimitedValuesViewModel_CreateMenu_View,
                new CheckableMenuItem(RS.ExtendedGridWithLimitedValuesViewModel_CreateMenu_ShowLimits, () => IsSliderVisible, c => IsSliderVisible = c),
                new CheckableMenuItem(RS.ExtendedGridWithLimitedValuesViewModel_CreateMenu_ValueTextVisible, () => IsValueTextVisible, c => IsValueTextVisible = c),
                new CheckableMenuItem(RS.ExtendedGridWithLimitedValuesViewModel_CreateMenu_LimitTextVisible, () => IsLimitTextVisible, c => IsLimitTextVisible = c)));

            ContextMenu.Add(_autolimitsContextMenu = new CallbackMenuItem(RS.ExtendedGridWithLimitedValuesViewModel_CreateMenu_Autolimits,
                ExecuteAutoCorrectionDialog));
            ContextMenu.Add(_autogainContextMenu = new CallbackMenuItem(RS.ExtendedGridWithLimitedValuesViewModel_CreateMenu_AutoGainDialog,
                ExecuteAutoGainDialog));
        }

        protected MenuItem ViewTypeMenu { get; set; }

        /// <summary>
        /// Profile section holding the three visibility flags, stored under the key passed to the
        /// base constructor.
        /// </summary>
        public class LimitedValueViewConfig : ExtendedConfig
        {
            public LimitedValueViewConfig()
                : base("LimitedValueViewConfig")
            {
            }

            public bool IsLimitTextVisible { get; set; }

            public bool IsValueTextVisible { get; set; }

            public bool IsSliderVisible { get; set; }

            /// <summary>
            /// Empty, so any stored combination of flags is accepted as is.
            /// </summary>
            public override void InternalValidate()
            {
            }
        }

        /// <summary>
        /// Gain cells and limit cells are counted separately across all cells of all rows, so each
        /// entry can be shown on its own. For example, with 3 selected limit cells and no selected
        /// gain cells, the auto-limits label is formatted with 3 and the auto-gain entry is hidden.
        /// </summary>
        public override void ContextMenuOpening()
        {
            var gainCount = Items
                .SelectMany(c => c.Items)
                .Select(c => c as GainGridCell<TRtt, TCfg>)
                .IgnoreNulls()
                .Count(c => c.IsSelected);

            if (gainCount > 0)
            {
                _autogainContextMenu.DisplayName = RS.ExtendedGridWithLimitedValuesViewModel_CreateMenu_AutoGainDialog
                    .FormatWith(gainCount);
                _autogainContextMenu.IsVisible = true;
            }
            else
            {
                _autogainContextMenu.IsVisible = false;
            }

            var count = Items
                .SelectMany(c => c.Items)
                .Select(c => c as LimitGridCell<TRtt, TCfg>)
                .IgnoreNulls()
                .Count(c => c.IsSelected);

            if (count > 0)
            {
                _autolimitsContextMenu.DisplayName = RS.ExtendedGridWithLimitedValuesViewModel_CreateMenu_Autolimits
                    .FormatWith(count);
                _autolimitsContextMenu.IsVisible = true;
            }
            else
            {
                _autolimitsContextMenu.IsVisible = false;
            }

            // Runs after both entries have been set, so the base class sees the final state.
            base.ContextMenuOpening();
        }

        /// <summary>
        /// The query is deferred: Any runs it once, and the dialog enumerates it again when it
        /// reads the cells.
        /// </summary>
        private void ExecuteAutoGainDialog()
        {
            var gains = Items
                .SelectMany(c => c.Items)
                .Select(c => c as GainGridCell<TRtt, TCfg>)
                .IgnoreNulls()
                .Where(c => c.IsSelected);

            // Nothing is opened when no gain cell is selected.
            if (!gains.Any())
            {
                return;
            }

            // ShowDialog is modal, so the After hook runs only once the dialog has closed. The two
            // hooks are virtual so derived classes can change what is paused around the dialog.
            BeforeExecuteAutoGainDialog();
            IoC.Get<IWindowManager>().ShowDialog(
                new GroupGainEditorViewModel<TRtt, TCfg>(gains, ResetStatistic, ApplySettings, RollbackSettings));
            AfterExecuteAutoGainDialog();
        }

        protected virtual void AfterExecuteAutoGainDialog()
        {
            IsUpdateDataEnabled = true;
        }

        protected virtual void BeforeExecuteAutoGainDialog()
        {
            IsUpdateDataEnabled = false;
        }

        /// <summary>
        /// Passed to the gain dialog as a callback; by default it does nothing and completes at
        /// once.
        /// </summary>
        protected virtual Task ResetStatistic()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same flow as the gain dialog, but data updates are switched off and back on directly
        /// rather than through overridable hooks.
        /// </summary>
        private void ExecuteAutoCorrectionDialog()
        {
            var limitCells = Items
                .SelectMany(c => c.Items)
                .Select(c => c as LimitGridCell<TRtt, TCfg>)
                .IgnoreNulls()
                .Where(c => c.IsSelected);

            if (!limitCells.Any())
            {
                return;
            }

            IsUpdateDataEnabled = false;
            IoC.Get<IWindowManager>().ShowDialog(new GroupLimitEditorViewModel<TRtt, TCfg>(limitCells));
            IsUpdateDataEnabled = true;
        }

        /// <summary>
        /// The base grid settings are written first, then this class's visibility flags as a
        /// separate section.
        /// </summary>
        public override void Save(IProfile profile)
        {
            base.Save(profile);

            profile.Set(new LimitedValueViewConfig
            {
                IsLimitTextVisible = IsLimitTextVisible,
                IsValueTextVisible = IsValueTextVisible,
                IsSliderVisible = IsSliderVisible
            });
        }

        /// <summary>
        /// Assigns through the properties rather than the fields, so the loaded flags also reach
        /// the columns.
        /// </summary>
        public override void Load(IProfile profile)
        {
            base.Load(profile);
            var cfg = profile.Get<LimitedValueViewConfig>();

            IsLimitTextVisible = cfg.IsLimitTextVisible;
            IsValueTextVisible = cfg.IsValueTextVisible;
            IsSliderVisible = cfg.IsSliderVisible;
        }

        /// <summary>
        /// Setting a flag copies it to every column in Columns that is a LimitedValueColumn and
        /// skips the rest. No change notification is raised here.
        /// </summary>
        public bool IsLimitTextVisible
        {
            get { return _isLimitTextVisible; }
            set
            {
                _isLimitTextVisible = value;
                Columns.Select(c => c as LimitedValueColumn)
                    .IgnoreNulls()
                    .ForEach(c => c.IsLimitTextVisible = value);
            }
        }

        public bool IsValueTextVisible
        {
            get { return _isValueTextVisible; }
            set
            {
                _isValueTextVisible = value;
                Columns.Select(c => c as LimitedValueColumn)
                    .IgnoreNulls()
                    .ForEach(c => c.IsValueTextVisible = value);
            }
        }

        public bool IsSliderVisible
        {
            get { return _isSliderVisible; }
            set
            {
                _isSliderVisible = value;
                Columns.Select(c => c as LimitedValueColumn)
                    .IgnoreNulls()
                    .ForEach(c => c.IsSliderVisible = value);
            }
        }
    }
}
