/*
 * Gives access to one VOR device at a virtual path. Init sets up three ActiveDeviceSwitcher
 * objects, each with two ids, a name and a number. It then opens the device configuration and
 * subscribes the three switchers to the RCU status stream. Bounds are read and written through the
 * configuration key ANT_ARRAY_LDA1. The telemetry reads use whichever device the matching switcher
 * currently holds as active, and return a null result when it holds none. DisposeAsync releases
 * the switchers, the configuration and the status subscriptions.
 */
using Tormeno.Net.Desc;
using ElbeBex.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElbeBex.UrbNet
{
    public class VorDriver : IVorDriver
    {
        private ICfgComplex _cfg;
        private ActiveDeviceSwitcher _monDevILS2 = new ActiveDeviceSwitcher();
        private ActiveDeviceSwitcher _VORMod = new ActiveDeviceSwitcher();
        private ActiveDeviceSwitcher _VORAmp = new ActiveDeviceSwitcher();
        /// <summary>
        /// Holds the status subscriptions made in Init so that DisposeAsync can dispose them.
        /// </summary>
        private Stack<IDisposable> _handlers = new Stack<IDisposable>();

        public VorDriver()
        {            
        }

        public async Task Init(string virtualPath, IRcuDriver rcu)
        {
            await _monDevILS2.Init(virtualPath, "3", "4", "MonDevILS2", 295);
            await _VORMod.Init(virtualPath, "1", "2", "VORMod", 401);
            await _VORAmp.Init(virtualPath, "5", "6", "VORAmp", 402);
            // _cfg is only assigned here, so ReadBounds and WriteBounds need Init to have finished
            // first.
            _cfg = await UrbNetHelper.GetCfgComplex(UrbNetService.Instance).OpenDevice(virtualPath);
            _handlers.Push(rcu.Status.Subscribe(_monDevILS2));
            _handlers.Push(rcu.Status.Subscribe(_VORMod));
            _handlers.Push(rcu.Status.Subscribe(_VORAmp));
        }

        public Task<VorChLimit> ReadBounds()
        {
            return _cfg.Read<VorChLimit>("ANT_ARRAY_LDA1");
        }

        public Task WriteBounds(VorChLimit bounds)
        {
            return _cfg.Write("ANT_ARRAY_LDA1", bounds);
        }

        public Task<VorMonDevRtt> ReadMonDevRtt()
        {
            // When no device is active, the task completes with null instead of failing, so
            // callers must check the result for null.
            if (_monDevILS2.Active == null)
                return Task.Factory.StartNew(() => { return (VorMonDevRtt)null; });
            var method = _monDevILS2.Active.Method("getVorCurData");
            Instance args = method.CreateArgs();
            // The call requests data only for channel evcnCh1.
            args.Value.ch_num = "evcnCh1";
            return UrbMethodHelper.CallWithResult<VorMonDevRtt>(method, args);
        }

        public Task<VorModRtt> ReadVorModRtt()
        {
            if (_VORMod.Active != null)
                return UrbMethodHelper.CallWithResult<VorModRtt>(_VORMod.Active.Method("ControlCenterData"), null);
            return Task.Factory.StartNew(() => { return (VorModRtt)null; });
        }

        public Task<VorAmpRtt> ReadAmpRtt()
        {
            if (_VORAmp.Active != null)
                return _VORAmp.Active.Property("telemetry").Read<VorAmpRtt>();
            return Task.Factory.StartNew(() => { return (VorAmpRtt)null; });
        }

        #region IAsyncDisposable

        public bool IsDisposed { get; set; }

        public async Task DisposeAsync()
        {
            await _monDevILS2.DisposeAsync();
            await _VORMod.DisposeAsync();
            await _VORAmp.DisposeAsync();

            // _cfg is still null if Init never reached OpenDevice.
            if (_cfg != null)
                await _cfg.DisposeAsync();
            // The stack returns subscriptions in reverse order, so the last one pushed in Init is
            // disposed first.
            foreach (var i in _handlers)
                i.Dispose();

            // The flag is set only after every release step above has completed without throwing.
            IsDisposed = true;
        }

        #endregion
    }
}
