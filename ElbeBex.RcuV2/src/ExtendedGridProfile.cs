/*
 * Plain data holders for a saved grid layout: a common flag plus string-keyed per-column and
 * per-row profiles. The Save methods of ExtendedGridColumn and ExtendedGridRow produce them, and
 * their Load methods consume them.
 */
using System.Collections.Generic;

namespace ElbeBex.RcuV2
{

    public class ExtendedGridRowProfile
    {
        public bool IsVisible { get; set; }
    }

    public class ExtendedGridColumnProfile
    {
        /// <summary>
        /// A negative value makes ExtendedGridColumn.Load leave the column's position unchanged.
        /// </summary>
        public int DisplayIndex { get; set; }
        public bool IsVisible { get; set; }
        public double Width { get; set; }
    }

    public class ExtendedGridCommonProfile
    {
        public bool IsVisible { get; set; }
    }

    public class ExtendedGridProfile
    {
        public ExtendedGridCommonProfile Common { get; set; }
        public Dictionary<string, ExtendedGridColumnProfile> Columns { get; set; }
        public Dictionary<string, ExtendedGridRowProfile> Rows { get; set; }
    }
}
