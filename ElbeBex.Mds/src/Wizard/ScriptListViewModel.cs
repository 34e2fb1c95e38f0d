/*
 * Holds the wizard's script list, the currently selected script and a select-all flag. Update
 * replaces the list. Setting IsAllSelected selects or clears scripts in bulk. Hanlde reacts to a
 * single script's SelectedScriptEvent by updating SelectedScript and reconciling IsAllSelected.
 * _isIntAllScriptSelectionChanged is set while the class changes selection itself, so these two
 * paths do not trigger each other. Both bulk selection and event handling bubble TotalTimeChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using Caliburn.Micro;
using System.Collections;
using NLog;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.Mds.Wizard
{
    public class ScriptListViewModel : 
        ConductorActiveWithEvents<IScriptViewModel>, 
        IEventHanlde<SelectedScriptEvent>
    {
        private readonly Subject<IScriptViewModel> _onSelectionChanged = new Subject<IScriptViewModel>(); 

        private IScriptViewModel _selectedScript;
        private bool _isContainAnyScripts;
        private string _viewContext;
        private bool _isAllSelected;
        /// <summary>
        /// While true, SelectedScriptEvent messages are ignored and the IsAllSelected setter does
        /// not touch the scripts.
        /// </summary>
        private bool _isIntAllScriptSelectionChanged;
        
        public void Update(IEnumerable<IScriptViewModel> scripts)
        {
            Items.Clear();

            foreach (var script in scripts)
            {
                ActivateItem(script);
            }
            // IsContainAnyScripts is set to false for an empty sequence.
            IsContainAnyScripts = Items.Any();
        }

        public string ViewContext
        {
            get { return _viewContext; }
            set
            {
                if (value == _viewContext) return;
                _viewContext = value;
                NotifyOfPropertyChange(() => ViewContext);
            }
        }

        public bool IsAllSelected
        {
            get { return _isAllSelected; }
            set
            {
                if (value == _isAllSelected) return;
                _isAllSelected = value;

                // When CheckAllScriptSelection changes the flag, the guard is set, so only the
                // flag changes and the scripts keep their selection.
                if (!_isIntAllScriptSelectionChanged)
                {
                    SelectingAllScripts(_isAllSelected);
                }         

                NotifyOfPropertyChange(() => IsAllSelected);
            }
        }

        /// <summary>
        /// Unavailable scripts are left unchanged. Available scripts are selected only when
        /// isSelected is true and the script is a default; otherwise they are cleared. Example:
        /// selecting all with A (default), B (non-default, selected) and C (unavailable, selected)
        /// gives A selected, B cleared and C still selected.
        /// </summary>
        private void SelectingAllScripts(bool isSelected)
        {
            foreach (var script in Items)
            {
                _isIntAllScriptSelectionChanged = true;
                if (script.IsAvailable)
                {
                    if (isSelected && script.IsDefaults)
                    {
                        script.IsSelected = true;
                    }
                    else
                    {
                        script.IsSelected = false;
                    }
                }
                _isIntAllScriptSelectionChanged = false;
            }
            // Raised once after the loop, not once per script.
            this.Buble(new TotalTimeChanged());
        }

        public bool IsValid()
        {
            return Items.Any();
        }

        public bool IsContainAnyScripts
        {
            get { return _isContainAnyScripts; }
            set
            {
                if (value == _isContainAnyScripts) return;
                _isContainAnyScripts = value;
                NotifyOfPropertyChange(() => IsContainAnyScripts);
            }
        }

        public IScriptViewModel SelectedScript
        {
            get
            {
                return _selectedScript;
            }
            set
            {
                if (Equals(value, _selectedScript)) return;
                _selectedScript = value;
                NotifyOfPropertyChange(() => SelectedScript);
                // Observers are told only on a real change, after the property notification.
                _onSelectionChanged.OnNext(_selectedScript);                   
            }
        }


        public IObservable<IScriptViewModel> OnSelectionChanged
        {
            get
            {
                return _onSelectionChanged;
            }

        }

        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                // The subject is disposed only on close, not on a plain deactivation.
                _onSelectionChanged.Dispose();
            }
            base.OnDeactivate(close);
        }

        public void Hanlde(SelectedScriptEvent message)
        {
            // Events raised during the class's own selection changes are dropped here, so a bulk
            // change does not recurse.
            if (!_isIntAllScriptSelectionChanged)
            {
                SelectedScript = message.Script;
                CheckAllScriptSelection(message.Script);
                this.Buble(new TotalTimeChanged());
            }                    
        }

        private void CheckAllScriptSelection(IScriptViewModel script)
        {            
            // A default script that is cleared while all are selected turns the flag off without
            // clearing the other scripts.
            if (IsAllSelected && script.IsDefaults && !script.IsSelected)
            {
                _isIntAllScriptSelectionChanged = true;
                IsAllSelected = false;
                _isIntAllScriptSelectionChanged = false;
            } 

            // A default script that is selected sets the flag back on only if every available
            // default is now selected. Example: with two available defaults, selecting the first
            // leaves the flag false, and selecting the second makes it true. Non-default scripts
            // never change the flag.
            if (!IsAllSelected && script.IsDefaults && script.IsSelected) 
            {
                _isIntAllScriptSelectionChanged = true;
                IsAllSelected = Items.Where(a => a.IsDefaults && a.IsAvailable).All(a => a.IsSelected);
                _isIntAllScriptSelectionChanged = false;
            }
        }
    }
}
