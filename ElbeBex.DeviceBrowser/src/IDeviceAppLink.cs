/*
 * Declares the contracts for device views. Info panels carry an order number and take a DeviceInfo
 * through Update, with separate Activate and Deactivate calls. App links are placed in a
 * DeviceAppGroup with an order number and are checked and executed against a DeviceInfo.
 */
using System.ComponentModel;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.DeviceBrowser
{
    public interface IDeviceInfoPanel : IHaveDisplayName
    {
        /// <summary>
        /// Порядок отображения
        /// </summary>
        int OrderNumber { get; }

        void Update(DeviceInfo device);

        void Activate();

        void Deactivate();

    }

    /// <summary>
    /// Link groups; the panel shows the groups in this order.
    /// </summary>
    public enum DeviceAppGroup
    {
        /// <summary>
        /// No values are assigned, so Base is 0 and each later member is one higher, which makes
        /// Other 12.
        /// </summary>
        Base,
        Maintenance,
        Tools,
        Special,
        Hardware,
        Devices,
        Settings,
        Options,
        Service,
        System,
        UrbEditors,
        DebugTools,
        Other
    }

    public interface IDeviceAppLink
    {
        /// <summary>
        /// An unset or default DeviceAppGroup value is Base, because Base is 0.
        /// </summary>
        DeviceAppGroup Group { get; }

        object Icon { get; }

        string Title { get; }

        string Description { get; }

        int OrderNumber { get; }

        bool CheckDevice(DeviceInfo deviceInfo);

        bool CanExecute(DeviceInfo deviceInfo);

        void Execute(DeviceInfo info);
    }
}
