/*
 * Reads and writes a device's GUID and serial number through a URB driver obtained from
 * UrbNetService. Init must complete first, because every other member uses the _urb field it
 * assigns. DisposeAsync releases that driver and then sets IsDisposed.
 */
using System;
using System.Threading.Tasks;
using ElbeBex.UrbNet;
using IAsyncDisposable = ElbeBex.UrbNet.IAsyncDisposable;
namespace ElbeBex.Guid
{
    public class GuidDriver : IGuidDriver, INetService, IAsyncDisposable
    {
        // ReSharper disable once InconsistentNaming
        private IUrbDriver _urb;

        private static readonly DateTime TimeOrigin = new DateTime(2000, 1, 1, 0, 0, 0);

        public async Task Init(string virtualPath)
        {
            _urb = await UrbNetHelper.CreateAndInitUrb(UrbNetService.Instance, virtualPath, "URB");
        }

        public Task<UrbGuid> ReadGuid()
        {
            return _urb.Property("ID").Read<UrbGuid>();
        }

        public Task WriteGuid(UrbGuid guid)
        {
            return UrbMethodHelper.CallWithArgs(_urb.Method("writeGUID"), guid);
        }

        public Task<uint> ReadSerialNumber()
        {
            return _urb.Property("Serial").ReadSimple<uint>();
        }

        public Task WriteSerialNumber(uint sn)
        {
            return _urb.Property("Serial").WriteSimple(sn);
        }

        public uint GenerateSerialNumber()
        {
            // Counts whole seconds of local time since TimeOrigin; the cast drops the fraction.
            // For example, 2000-01-02 00:00:10.7 gives 86410.
            return  (uint)(DateTime.Now - TimeOrigin).TotalSeconds;
        }

        public bool IsDisposed { get; private set; }
        public async Task DisposeAsync()
        {
            await _urb.DisposeAsync();
            // Set only after disposal completes, so if the driver's DisposeAsync throws,
            // IsDisposed stays false.
            IsDisposed = true;
        }
    }
}
