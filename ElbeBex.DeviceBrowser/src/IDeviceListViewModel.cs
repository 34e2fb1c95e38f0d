/*
 * Declares a screen that lists IDeviceViewModel items and narrows them with a predicate over
 * DeviceInfo. It exposes the selection both as settable properties and as observable streams.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.DeviceBrowser
{
    public interface IDeviceListViewModel : 
        IScreen, 
        INotifyPropertyChangedEx
    {
        /// <summary>
        /// This is the WPF SelectionMode from System.Windows.Controls, whose values are Single,
        /// Multiple and Extended.
        /// </summary>
        SelectionMode SelectionMode { get; set; }

        void SetFilter(Func<DeviceInfo, bool> filter);
    
        bool IsContainAnyDevices { get; set; } 

        void RefreshDevices();

        bool IsRefreshing { get; set; }

        IDeviceViewModel SelectedDevice { get; set; }

        IObservable<IDeviceViewModel> OnSelectionChanged { get; }

        IObservable<DeviceViewChangedEvent> OnViewChanged { get; }

        IEnumerable<IDeviceViewModel> SelectedDevices { get; }


    }
}
