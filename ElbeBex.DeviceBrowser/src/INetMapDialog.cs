/*
 * Declares a device picker dialog that narrows devices with a predicate over DeviceInfo and
 * exposes both a single selected device and a sequence of selected devices.
 */
using System;
using System.Collections.Generic;

using Caliburn.Micro;

namespace ElbeBex.DeviceBrowser
{
    public interface INetMapDialog : IHaveDisplayName
    {
        bool CanSelectMultiple { get; set; }

        UrbNet.DeviceInfo SelectedDevice { get; }

        IEnumerable<UrbNet.DeviceInfo> SelectedDevices { get; }

        void SetFilter(Func<UrbNet.DeviceInfo, bool> filter);
    }
}
