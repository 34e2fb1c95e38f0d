/*
 * Collects display tiles under one titled group. Each Add method builds a tile, gives it a title
 * and description, appends it to Items and returns it so the caller can feed it values. As an
 * AllActive conductor, it keeps all tiles active at the same time rather than one at a time.
 */
using System;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public class GroupViewModel : Conductor<Screen>.Collection.AllActive
    {
        public GroupViewModel(string title)
        {
            DisplayName = title;
        }


        /// <summary>
        /// valueFormat is a composite format string applied to each incoming value; the default
        /// "{0:N2}" shows 7.5 with two decimals as 7.50.
        /// </summary>
        public SimpleDigitViewModel AddSimpleDigit(string title, string desc, string valueFormat = "{0:N2}")
        {
            var item = new SimpleDigitViewModel(valueFormat)
            {
                DisplayName = title,
                Description = desc,
                
            };

            Items.Add(item);
            return item;
        }

        /// <summary>
        /// A null editCallBack leaves the tile's CanEdit false, so its Edit action stays disabled.
        /// </summary>
        public ThresholdMinViewModel AddThresholdMin(string title, string desc, Action<ThresholdMinMaxViewModel> editCallBack,
            string valueFormat = "{0:N2}", string limitsFormat = "{0:N2}")
        {
            var item = new ThresholdMinViewModel(valueFormat, limitsFormat, editCallBack)
            {
                DisplayName = title,
                Description = desc,
            };

            Items.Add(item);
            return item;
        }

        public ThresholdMinMaxViewModel AddThresholdMinMax(string title, string desc, Action<ThresholdMinMaxViewModel> editCallBack, 
            string valueFormat = "{0:N2}", string limitsFormat = "{0:N2}")
        {
            var item = new ThresholdMinMaxViewModel(valueFormat, limitsFormat, editCallBack)
            {
                DisplayName = title,
                Description = desc,
            };

            Items.Add(item);
            return item;
        }

        /// <summary>
        /// Text tiles take no format; a null string shows as a dash placeholder.
        /// </summary>
        public StringStateViewModel AddStringState(string title, string desc)
        {
            var item = new StringStateViewModel
            {
                DisplayName = title,
                Description = desc,
            };

            Items.Add(item);
            return item;
        }
    }
}
