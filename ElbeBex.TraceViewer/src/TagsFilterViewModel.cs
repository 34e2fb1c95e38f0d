/*
 * Base for filters keyed on one string field of a trace event, where subclasses choose the field
 * through GetTagValue. OnMessage gathers each distinct non-blank value into a checkable item, and
 * GenerateFilter turns the checked items into a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace ElbeBex.TraceViewer
{
    public abstract class TagsFilterViewModel : Conductor<TagsFilterItemViewModel>.Collection.OneActive, IFilter
    {
        /// <summary>
        /// Holds the tags already turned into items, so each value gets only one item.
        /// </summary>
        private readonly HashSet<string> _hashSet = new HashSet<string>();
        private readonly object _sync = new object();
        private bool _isNotEmpty;

        #region IFilter Members

        public void OnMessage(TraceEventViewModel info)
        {
            var tag = GetTagValue(info);
            // The lock keeps the duplicate check and the item addition together as one step.
            lock (_sync)
            {
                if (!string.IsNullOrWhiteSpace(tag))
                {
                    if (_hashSet.Add(tag))
                    {
                        IsNotEmpty = true;
                        Items.Add(new TagsFilterItemViewModel(tag));
                    }
                }
            }
        }

        public Func<TraceEventViewModel, bool> GenerateFilter()
        {
            // A snapshot of the checked names, so later checkbox changes take effect only when
            // GenerateFilter is called again.
            var filter = new HashSet<string>(Items.Where(o => o.IsChecked).Select(o => o.Name));
            // Events with a blank tag always pass; with only "A" checked, tag "B" is hidden while
            // an empty tag is shown.
            return o => string.IsNullOrWhiteSpace(GetTagValue(o)) || filter.Contains(GetTagValue(o));
        }

        #endregion

        public bool IsNotEmpty
        {
            get { return _isNotEmpty; }
            set
            {
                if (value == _isNotEmpty) return;
                _isNotEmpty = value;
                NotifyOfPropertyChange(() => IsNotEmpty);
            }
        }

        protected abstract string GetTagValue(TraceEventViewModel model);
    }
}
