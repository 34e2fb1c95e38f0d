/*
 * DiagnosticMap holds a device's diagnostic channels and their causes, together with a
 * fixed-length history of the addresses of causes that changed. DiagServer attaches
 * getServiceStatus, enumerate and diff handlers to the device's Diag server interface. A cause
 * address packs the channel ID into the high byte and the cause number into the low byte.
 * Enumerate and diff feed matching causes into a single shared encoder until it refuses one. After
 * a call completes, the handler commits the history, returning the new commit ID to the client,
 * and copies the encoder's bytes into the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Tormeno.Net.Service.Diag.Model;
namespace Tormeno.Net.Service.Diag.Server
{
   public class DiagnosticMap {
    private readonly History history;
    private readonly List<Channel> channels = new List<Channel>();

    public DiagnosticMap(Device device_desc,int history_length=256) {
      DeviceDescription = device_desc;
      history = new History(history_length);
      foreach (var ch in DeviceDescription.Channels) {
        channels.Add(new Channel(this, ch.Value));
      }
      // The binary search in getChannel(int) and the first-match scan in tryFindChannelGE both
      // assume this sort leaves channels in ascending ID order.
      channels.Sort(UniqueExtension.Comparer);
    }

    public Device DeviceDescription { get; }
    public IReadOnlyList<Channel> Channels { get { return channels; } }
    public void onChanged(Cause c)  {
      history.push((UInt16)c.Address);
    }
    public Channel getChannel(string name) {
      return channels.FirstOrDefault(c => c.Description.Name == name);
    }
    public Channel getChannel(int id) {
      var rc = channels.binarySearch(id);
      return rc >= 0 ? channels[rc] : null;
    }
    public Cause getCause(string channel, string cause) {
      return getChannel(channel)?.getCause(cause);
    }
    public Cause getCause(int address) {
      // For example, address 0x0305 resolves to cause 5 of the channel with ID 3.
      return getChannel(address >> 8)?.getCause(address & 0xFF);
    }
    /// <summary>
    /// Walks from the first existing cause at or after start_address, across all later channels. It
    /// returns how many causes passed the filters, counting the one the observer refused.
    /// </summary>
    public UInt32 enumerate(iObserver observer,UInt16 start_address=0,UInt32 channel_map=0xFFFFFFFF,UInt16 include_attr_filter=0xFFFF,UInt16 exclude_attr_filter=0) {
      UInt32 count = 0;
      byte ch_inx, cs_inx;
      if (!findCauseOffset(start_address, out ch_inx, out cs_inx))
        return count;
      while(true) {
        var ch = getChannelByIndex(ch_inx);
        if (ch == null)
          break;
        // Each bit of channel_map selects the channel whose ID is that bit's position.
        if ((channel_map & (1 << ch.ID)) != 0) {
          for (int a = cs_inx; a < ch.Causes.Count; a++) {
            var cs = ch.Causes[a];
            // A null entry ends this channel early, and the walk moves on to the next channel.
            if (cs == null)
              break;
            if (cs.filter(include_attr_filter, exclude_attr_filter)) {
              count++;
              // When the observer refuses a cause, the walk stops there so the caller can resume
              // from that cause later.
              if (!observer.cause(cs))
                return count;
            }
          }
        }
        ch_inx++;
        // Only the first channel starts partway through; every later channel starts from its first
        // cause.
        cs_inx = 0;
      }
      return count;
    }
    public bool diff(iObserver observer, UInt16 commit_id=0, UInt32 channel_map=0xFFFFFFFF, UInt16 include_attr_filter=0xFFFF, UInt16 exclude_attr_filter=0) {
      // Before any commit there is nothing to replay, so this counts as success with no output.
      if (history.CommitCount == 0)
        return true;
      // False means the commit has been dropped from the fixed-length history, was never issued,
      // or its changes did not all fit, so the client must enumerate again.
      if (!history.hasCommit(commit_id))
        return false;
      var seq = new UInt16[history.Capacity];
      // The buffer holds a whole history, and pull returns how many addresses it filled.
      var rc = history.pull(commit_id, seq, (uint)history.Capacity);
      for (UInt32 a = 0;a<rc;a++) {
        var cs= getCause(seq[a]);
        // Addresses that no longer resolve to a cause are skipped.
        if (cs == null)
          continue;
        if ((channel_map & (1 << cs.Channel.ID)) == 0)
          continue;
        if (!cs.filter(include_attr_filter, exclude_attr_filter))
          continue;
        // A refused cause means the diff could not be sent in full, so the client must enumerate.
        if (!observer.cause(cs))
          return false;
      }
      return true;
    }
    public UInt16 commit() { return history.commit(); }
    public void onUpdated(Cause cause) {
      if (cause == null)
        return;
      history.push((UInt16)cause.Address);
    }
    private Channel getChannelByIndex(byte inx) {
      return inx >= channels.Count ? null : channels[inx];
    }
    private bool tryFindChannelGE(byte ch_id,out byte inx) {
      inx = 0;
      for (int a=0;a<channels.Count;a++) {
        if (channels[a].ID >= ch_id) {
          inx = (byte)a;
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// For example, 0x0210 finds the first channel with ID 2 or higher and looks there for a cause
    /// at or above 0x10. If there is none, it retries from channel 3 at cause 0.
    /// </summary>
    private bool findCauseOffset(UInt16 addr, out byte ch_inx,out byte cs_inx) {
      ch_inx = cs_inx = 0;
      byte ch = (byte)(addr >> 8);
      byte cs = (byte)(addr & 0xFF);
      while (true) {
        if (!tryFindChannelGE(ch,out ch_inx))
          return false;
        if (channels[ch_inx].tryFindCauseGE(cs, out cs_inx))
          return true ;
        ch += 1;
        cs = 0;
      }
    }
  }

   public class DiagServer:IDisposable {
    public iVirtualDevice Device { get; }
    public DiagnosticMap Map { get; }
    public iServerInterface Interface { get; private set; }
    private readonly Encoder encoder = new Encoder();

    public DiagServer(iVirtualDevice dev,Library lib) {
      Device = dev;
      // The diagnostic layout is chosen by the card's VID, and a device with no matching
      // description cannot be served.
      var dd = lib.getDevice((Int32)dev.Card.VID);
      if (dd == null)
        throw new ArgumentException($"Описание диагностики для устройства с VID:{dev.Card.VID} отсутствует");
      Map = new DiagnosticMap(dd, 0x100);
      install();
    }
    /// <summary>
    /// The null check makes a second Dispose call do nothing.
    /// </summary>
    public void Dispose() {
        if (Interface == null)
          return;
      uninstall();
      Interface = null;
    }

    private void install() {
      // If the device is not an iLocalDevice, this cast throws InvalidCastException.
      Interface = ((iLocalDevice)Device).getServerInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Diag));
      if (Interface == null)
        throw new ArgumentException($"Устройство {Device.Description.Name} не поддерживает сервис DIAG");
      Interface.Methods.getItem("getServiceStatus").Call = h => {
        h.RetValue.getItem("service_version").Value = 1;
        h.RetValue.getItem("channels_count").Value = Map.Channels.Count;
        h.RetValue.getItem("vid").Value = Device.Card.VID;
        h.RetValue.getItem("cid").Value = Device.Card.CID;
        h.Method.reply(h);
      };
      Interface.Methods.getItem("enumerate").Call = h => {
        // All handlers share one encoder, so each call clears what the previous call left behind.
        encoder.clear();
        var fm = h.Args.getItem("filter").Value;
        Map.enumerate(encoder, (UInt16)h.Args.getItem("address").Value, (UInt32)fm.channel_map,
          (UInt16)fm.attr_include, (UInt16)fm.attr_exclude);
          // Zero means everything fit; otherwise this is the address of the refused cause, from
          // which the client continues.
          h.RetValue.Value.next_address = encoder.getBrokenCause()==null?0:encoder.getBrokenCause().Address;
        // This commit marks the point that a later diff call measures changes from.
        h.RetValue.Value.commit_id = Map.commit();
        (h.RetValue.Value.data as Desc.VariantInstance).VariantValue.clear();
        (h.RetValue.Value.data as Desc.VariantInstance).append(encoder.Data.Host, 0, encoder.Data.Length);
        h.Method.reply(h);
      };
      Interface.Methods.getItem("diff").Call = h => {
        encoder.clear();
        var fm = h.Args.getItem("filter").Value;
        if (!Map.diff(encoder, (UInt16)h.Args.getItem("commit_id").Value, (UInt32)fm.channel_map,
          (UInt16)fm.attr_include, (UInt16)fm.attr_exclude)) {
          // An rc of 1 tells the client its commit is no longer usable; no new commit is issued in
          // this case.
          h.RetValue.Value.rc = 1;
          h.Method.reply(h);
          return;
        }
        h.RetValue.Value.rc = 0;
        h.RetValue.Value.commit_id = Map.commit();
        (h.RetValue.Value.data as Desc.VariantInstance).VariantValue.clear();
        (h.RetValue.Value.data as Desc.VariantInstance).append(encoder.Data.Host, 0, encoder.Data.Length);
        h.Method.reply(h);
      };
    }
    private void uninstall() {
      // Clearing the callbacks detaches the map from the interface so it no longer receives calls.
      Interface.Methods.getItem("getServiceStatus").Call = null;
      Interface.Methods.getItem("enumerate").Call = null;
      Interface.Methods.getItem("diff").Call = null;
    }
  }
}
