/*
 * Keeps a display list of at most 100 detected frames. Frames the driver already holds are loaded
 * at construction. After that, new frames arrive in one-second batches, each reduced to one frame
 * per channel. Every frame becomes a FrameViewModel item, and the earliest-added item is closed
 * once the count passes 100.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Frames are equal when their channel numbers match; the hash is the channel number,
    /// consistent with that.
    /// </summary>
    public class ChnnaleFrameEquals : System.Collections.Generic.IEqualityComparer<RdfTargetFrame>
    {
        public bool Equals(RdfTargetFrame x, RdfTargetFrame y)
        {
            return x.ChannelNumber == y.ChannelNumber;
        }

        public int GetHashCode(RdfTargetFrame obj)
        {
            return obj.ChannelNumber;
        }
    }


    public class FrameListViewModel : Conductor<FrameViewModel>.Collection.OneActive, IDisposable
    {
        private readonly IDisposable _subscribe;

        public FrameListViewModel() { }

        protected override void OnViewLoaded(object view)
        {
            // Only the collection view is sorted, newest first; Items keeps insertion order, which
            // AddFrame relies on when dropping the first item.
            var defaultView = CollectionViewSource.GetDefaultView(this.Items);
            if (defaultView != null && defaultView.CanSort)
            {
                defaultView.SortDescriptions.Add(
                new SortDescription("DetectedTime", ListSortDirection.Descending));
            }
            base.OnViewLoaded(view);
        }

        public FrameListViewModel(IRdfDriver rdfDriver) : this()
        {
            foreach (var frame in rdfDriver.GetFrames())
                AddFrame(frame);
            // Example: three channel-5 frames and one channel-7 frame within a second add two
            // items.
            _subscribe = rdfDriver.OnFrameAdd.Buffer(TimeSpan.FromSeconds(1)).SelectMany(d => d.Distinct(new ChnnaleFrameEquals())).Subscribe(AddFrame);
        }

        private void AddFrame(RdfTargetFrame frame)
        {            
            ActivateItem(new FrameViewModel(frame));
            // Checked after each add, so the 101st frame closes the earliest-added one.
            if (Items.Count > 100)
                DeactivateItem(Items.First(), true);

        }

        public void Dispose()
        {
            if (_subscribe != null)
                _subscribe.Dispose();
        }
    }
}
