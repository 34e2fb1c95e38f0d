/*
 * Keeps a client-side mirror of a remote diagnostic interface up to date. DiagnosticService hooks
 * the shared network ticker and forwards each tick to every DiagEndPoint, and drops an endpoint
 * once its last handle is gone. Each endpoint runs a timer-driven state machine. A
 * getServiceStatus handshake learns or checks the VID and builds the Map. Paged enumerate calls
 * then load the full state into the Map, and diff calls carrying the last commit id fetch changes
 * at the refresh interval. Failures count against the link thresholds; once past them, the
 * endpoint falls back to the handshake and raises ConnectionLost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Libs;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;

namespace Tormeno.Net.Service.Diag
{

   /// <summary>
   /// Events passed to onEvent subscribers as the endpoint moves through its handshake, sync and
   /// poll cycle.
   /// </summary>
   public enum eDiagDeviceEvent
   {
      No = 0,

      VidChanged,
      UnsuportedDevice,
      MissingDevice,
      MapTypeChanged,

      ConnectionLost,

      StartHandshake,

      StartSyncing,
      DoneSyncing,

      Poll,
   }

   public class DiagEndPoint : IDisposable
   {
      readonly LinkStatus link;

      private iRemoteClientInterface remote_interface;
      readonly CallAction enumerate_action;
      readonly CallAction diff_action;
      readonly CallAction get_status_action;

      /// <summary>
      /// Handles using this endpoint; tick returns false once it is empty, and the service then
      /// disposes the endpoint.
      /// </summary>
      readonly List<DiagDevice> handles = new List<DiagDevice>();

      /// <summary>
      /// Milliseconds until timer_tick runs. Reply states never reset it, so it stays at or below
      /// zero and the reply is checked on every tick.
      /// </summary>
      int timer;

      bool fixed_vid;

      /// <summary>
      /// Start address of the next enumerate page; a next_address of zero from the device ends the
      /// enumeration.
      /// </summary>
      int enumerated_last_address;

      /// <summary>
      /// Commit id sent with diff; it is -1 until the first enumerate page of a sync supplies one.
      /// </summary>
      int last_commit_id;

      int error_count;

      public DiagEndPoint(DiagnosticService host, iNetAddress addr, int vid = 0)
      {
         Service = host;
         Address = addr;
         // With OfflineThresold 2, fail gives up on the third consecutive failure, when
         // error_count reaches 3.
         link = new LinkStatus { DegradationThresold = 1, OfflineThresold = 2};
         RefreshTimeout = Service.RefreshTimeout;
         InternalState = eInternalState.Init;
         // The first handshake is due about a second before one refresh period (4000 ms with the
         // default 5000), never below zero.
         timer = Math.Max(0, Service.RefreshTimeout - 1000);

         VID = vid;

         // Without a VID the Map is built only after the handshake reports one; with a VID it is
         // built right away.
         if (vid == 0)
         {
            remote_interface = VirtualNetStuff.makeCustomRemoteInterfaceForce(host.Net, addr, WellKnownStuff.getInterfaceID(WellKnownInterface.Diag));
            fixed_vid = false;
         }
         else
         {
            remote_interface = VirtualNetStuff.makeCustomRemoteInterface(host.Net, addr, WellKnownStuff.getInterfaceID(WellKnownInterface.Diag), VID);
            fixed_vid = true;

            Map = Map.make(Service.Library, vid);
         }

         enumerate_action = remote_interface.callAction("enumerate");
         diff_action      = remote_interface.callAction("diff");
         get_status_action = remote_interface.callAction("getServiceStatus");
      }

      public event Action<DiagEndPoint, eDiagDeviceEvent> onEvent;

      public int PollTimer { get { return timer; } }

      void on_event(eDiagDeviceEvent eve)
      {
          if(onEvent != null)
              onEvent(this, eve);
      }

      enum eInternalState
      {
         Init,
         InitReply,
         Syncing,
         SyncingReply,
         Poll,
         PollReply,
      }

      eInternalState InternalState { get; set; }


      public DiagnosticService Service { get; private set; }

      public iNetAddress Address { get; private set; }

      public int RefreshTimeout { get; set; }

      public iLinkState LinkState { get { return link; } }

      public Filter Filter { get; set; }

      public int VID { get; private set; }

      public Map Map { get; private set; }


      /// <summary>
      /// Only while idle in Poll: zeroing the timer makes the next tick send a diff at once. In any
      /// other state it does nothing and returns false.
      /// </summary>
      public bool refresh()
      {
         if (InternalState != eInternalState.Poll)
            return false;

         timer = 0;
         return true;
      }

      public DiagDevice makeHandle()
      {
         var ret = new DiagDevice(this);

         handles.Add(ret);

         return ret;
      }

      public void disposeHandle(DiagDevice h)
      {
         handles.Remove(h);
      }

      public void Dispose()
      {
         if (remote_interface == null)
            return;

         // The loop ends only because disposing a handle removes it from the list, which is what
         // disposeHandle does.
         while(handles.Count > 0)
            handles[handles.Count-1].Dispose();

         handles.Clear();

         if (Map != null)
            Map.Dispose();

         Map = null;

         remote_interface.Dispose();

         remote_interface = null;
      }

      /// <summary>
      /// Counts the timer down by dt and runs one state step once it has expired; the Map is ticked
      /// on every call.
      /// </summary>
      public bool tick(int dt)
      {
         if (timer > 0)
            timer -= dt;

         if (timer <= 0)
            timer_tick();

         if (Map != null)
            Map.tick(dt);

         return handles.Count != 0;
      }

      /// <summary>
      /// Can only lower RefreshTimeout, to the smallest of the current value, refreshTime and each
      /// handle's RefreshTime: 5000, 8000 and a handle at 2000 give 2000.
      /// </summary>
      public void updateRefreshTime(int refreshTime)
      {
         var t = Math.Min(RefreshTimeout, refreshTime);

         foreach (DiagDevice h in handles)
            t = Math.Min(t, h.RefreshTime);

         RefreshTimeout = t;
      }

      /// <summary>
      /// Request states start a call and switch to their reply state. Reply states wait for
      /// Complete, then pick the next state and timer.
      /// </summary>
      void timer_tick()
      {
         switch(InternalState)
         {
         case eInternalState.Init:
            // An enumerate or diff call still in flight delays the handshake; the timer stays
            // expired, so this is checked again on the next tick.
            if (isWaitingReply())
               return;

            InternalState = eInternalState.InitReply;

            get_status_action.start(0);

            on_event(eDiagDeviceEvent.StartHandshake);

            break;

         case eInternalState.InitReply:
            if (get_status_action.Complete)
            {
               if (!get_status_action.Result.Ok)
               {
                  fail(get_status_action.Result, eInternalState.Init);

                  return;
               }

               // A missing or mismatched VID is not counted as a failure; the handshake is just
               // retried after the scaled search timeout.
               if (!tryUpdateVid((int)get_status_action.RetValue.getItem("vid").Value))
               {
                  timer = calculateTimeout(Service.SearchTimeout);
                  InternalState = eInternalState.Init;
                  return;
               }

               if (Map != null)
                  Map.EndPoint = this;

               // Jittered sync start: milliseconds masked to 0..255, times 3, plus 300, giving 300
               // to 1065 ms. For example, 100 gives 600.
               timer = (DateTime.Now.Millisecond & 0xff) * 3 + 300;
               InternalState = eInternalState.Syncing;

               enumerated_last_address = 0;
               last_commit_id = -1;

               error_count = 0;

               on_event(eDiagDeviceEvent.StartSyncing);
            }
            break;

         case eInternalState.Syncing:
            enumerate_action.Args.Value.address = enumerated_last_address;
            enumerate_action.Args.Value.filter = Filter.asBinary();
            enumerate_action.start(0);
            InternalState = eInternalState.SyncingReply;
            break;

         case eInternalState.SyncingReply:
            if (enumerate_action.Complete)
            {
               if (!enumerate_action.Result.Ok)
               {
                  fail(get_status_action.Result, eInternalState.Init);
                  return;
               }

               link.ok();

               var data = (VariantInstance)enumerate_action.RetValue.getItem("data");

               // A page that fails to decode counts as a failure; while under the threshold, the
               // same page is requested again.
               if (!Decoder.decode(data.VariantValue.Host, 0, data.Length, Map))
               {
                  fail(eInternalState.Syncing);
                  return;
               }

               error_count = 0;

               // Only the first page's commit_id is kept, so the first diff asks for the changes
               // made since enumeration began.
               if(last_commit_id < 0)
                  last_commit_id = (int)enumerate_action.RetValue.getItem("commit_id").Value;

               enumerated_last_address = (int)enumerate_action.RetValue.getItem("next_address").Value;

               // For more pages, Syncing with an expired timer requests the next page on the next
               // tick.
               if (enumerated_last_address != 0)
               {
                  InternalState = eInternalState.Syncing;
                  break;
               }

               InternalState = eInternalState.Poll;
               // This first wait uses RefreshTimeout without TimeMultiplier scaling.
               timer = RefreshTimeout;

               on_event(eDiagDeviceEvent.DoneSyncing);
            }
            break;

         case eInternalState.Poll:
            diff_action.Args.Value.commit_id = last_commit_id;
            diff_action.Args.Value.filter = Filter.asBinary();
            diff_action.start(0);
            InternalState = eInternalState.PollReply;
            break;

         case eInternalState.PollReply:
            // The link is marked ok on every tick spent waiting for the diff, not only on success.
            link.ok();
            if (diff_action.Complete)
            {
               if (!diff_action.Result.Ok)
               {
                  fail(get_status_action.Result, eInternalState.Init);
                  return;
               }

               string rc = (string)diff_action.RetValue.getItem("rc").Value;

               // Any other rc restarts the handshake; the timer is left expired, so the handshake
               // begins on the next tick.
               if (rc != "drcOk")
               {
                  InternalState = eInternalState.Init;
                  break;
               }

               var data = (VariantInstance)diff_action.RetValue.getItem("data");

               if (!Decoder.decode(data.VariantValue.Host, 0, data.Length, Map))
               {
                  fail(eInternalState.Poll);
                  break;
               }

               error_count = 0;

               last_commit_id = (int)diff_action.RetValue.getItem("commit_id").Value;

               timer = calculateTimeout(RefreshTimeout);
               InternalState = eInternalState.Poll;

               on_event(eDiagDeviceEvent.Poll);
            }
            break;
         }
      }

      bool isWaitingReply()
      {
         return !(enumerate_action.Complete && diff_action.Complete);
      }

      /// <summary>
      /// Example: 10000 with multiplier 2 gives 5000; with multiplier 1000 it gives 10, which is
      /// raised to the 100 ms floor.
      /// </summary>
      int calculateTimeout(int timeout)
      {
         return ((int)(timeout / Service.TimeMultiplier)).clamp(100, 3600000);
      }

      /// <summary>
      /// With a fixed VID only an equal VID is accepted. Otherwise any non-zero VID is adopted and
      /// the Map is rebuilt, even when the VID is unchanged.
      /// </summary>
      private bool tryUpdateVid(int vid)
      {
         if (fixed_vid)
            return (vid == this.VID);

         if(vid == 0)
            return false;

         this.VID  = vid;

         on_event(eDiagDeviceEvent.VidChanged);

         if (Map != null)
         {
            Map.Dispose();
            this.Map = null;
         }

         Map = Map.make(Service.Library, vid);

         on_event(eDiagDeviceEvent.MapTypeChanged);

         return true;
      }

      /// <summary>
      /// An UnknownInterfaceID result adds 100 to error_count, so the following increment passes
      /// the threshold at once and the endpoint drops back to Init.
      /// </summary>
      private bool fail(ResultCode rc, eInternalState repeate_state, int repeate_timeout = -1)
      {
          if (!rc.isNetCode() || rc.getAsNetCode() != eNetResult.Timeout)
          {
              if (rc.isOuroborosCode() && rc.getAsOuroborosCode() == eURBResultCode.UnknownInterfaceID)
              {
                  on_event(eDiagDeviceEvent.UnsuportedDevice);
                  error_count += 100;
              }
          }
          return fail(repeate_state, repeate_timeout);
      }

      /// <summary>
      /// Past OfflineThresold it resets to Init, clears the count and returns false. Otherwise it
      /// schedules repeate_state after repeate_timeout, or after the scaled search timeout when
      /// that is negative.
      /// </summary>
      private bool fail(eInternalState repeate_state, int repeate_timeout = -1)
      {
         link.fail();

         error_count += 1;

         if (error_count > link.OfflineThresold)
         {
            var old_IS = InternalState;
            InternalState = eInternalState.Init;
            timer = calculateTimeout(Service.SearchTimeout);
            error_count = 0;

            if(old_IS != eInternalState.Init)
               on_event(eDiagDeviceEvent.ConnectionLost);

            return false;
         }

         InternalState = repeate_state;
         timer = (repeate_timeout < 0) ? calculateTimeout(Service.SearchTimeout) : repeate_timeout;
         return true;
      }
   }

   /// <summary>
   /// RefreshTimeout is copied into each endpoint at creation, while SearchTimeout and
   /// TimeMultiplier are read each time they are used.
   /// </summary>
   public class DiagnosticService : IDisposable
   {
      List<DiagEndPoint> devs = new List<DiagEndPoint>();

      public DiagnosticService(iVirtualNet net, Library lib)
      {
         Net = net;
         Library = lib;
         NetManager.Instance.Ticker.TickEvent += Ticker_TickEvent;

         SearchTimeout = 10000;
         RefreshTimeout = 5000;
         TimeMultiplier = 1;
      }

      public iVirtualNet Net { get; private set; }

      public Library Library { get; private set; }

      public float TimeMultiplier { get; set; }

      public int SearchTimeout { get; set; }

      public int RefreshTimeout { get; set; }

      public void Dispose()
      {
         NetManager.Instance.Ticker.TickEvent -= Ticker_TickEvent;

         foreach (DiagEndPoint dev in devs)
            dev.Dispose();

         devs.Clear();
      }

      /// <summary>
      /// Without filtering, an endpoint at the same address is shared when vid is 0 or equals its
      /// VID. In every other case a new endpoint is added, so one address can have several.
      /// </summary>
      public iDiagDevice subscribe(iNetAddress addr, int vid = 0, bool with_remote_filtering_feature = false)
      {
         if (!with_remote_filtering_feature)
         {
            var t = getEndPoint(addr);

            if (t != null)
            {
               if (vid == 0 || t.VID == vid)
                  return t.makeHandle();
            }
         }

         var r = new DiagEndPoint(this, addr, vid);

         if (with_remote_filtering_feature)
            r.Filter = new Filter();

         devs.Add(r);

         return r.makeHandle();
      }

      /// <summary>
      /// The endpoint itself is removed on a later tick, once it has no handles left.
      /// </summary>
      public void unsubscribe(iDiagDevice dev)
      {
         dev.Dispose();
      }

      public IEnumerable<DiagEndPoint> EndPoints { get { return devs; } }

      DiagEndPoint getEndPoint(iNetAddress addr)
      {
         return devs.FirstOrDefault((d) => d.Address.Equals(addr));
      }

      void Ticker_TickEvent(int dt)
      {
         // A zero step is ignored, so no timer or state advances.
         if (dt == 0)
            return;

         for (int i = 0; i < devs.Count; ++i)
         {
            if (!devs[i].tick(dt))
            {
               devs[i].Dispose();
               // The decrement keeps the loop on the element that moved into the removed slot.
               devs.RemoveAt(i--);
            }
         }
      }
   }
}
