/*
 * Models one monitored device as a node tree. Device owns an RCU driver client and turns its
 * Offline, Online, Warning, Updated and Handshake events into leaf values, trouble flags and
 * bubbled messages. Each Updated event pushes the driver status through update into the
 * Enviroment, SupplyState and KitStatus children and the Device's own leaves, then folds
 * everything into one integral rating. The unknown_state flag, shared by driverOnEvent, update and
 * bubbling, makes Device.bubbling drop trace and value messages from construction and from each
 * Online event until a full status update has been applied. tick must be called periodically: it
 * runs the startup timeout and forwards time to the driver and telemetry. Dispose detaches the
 * event handler and releases the driver and telemetry.
 */
using System;
using System.Linq;
using System.Text;

using Tormeno.Net.Log;
using static Tormeno.Net.Service.DM.DMConf;

using RCU = Tormeno.Net.Driver.RCU;

namespace Tormeno.Net.Service.DM
{
    /// <summary>
    /// Устройство, 1 реплика РИК
    /// (в дальнейшем, возможно, появится устройство более высокого уровня) 
    /// </summary>
    public class Device : Node, IDisposable, iLogger
    {
        /// <summary>
        /// Startup grace period, in the units of tick's dt. If no Online event has arrived once
        /// tick has used it up, device_missed_trouble is raised. With dt = 1000 this happens on the
        /// tenth tick.
        /// </summary>
        const int cStartupDelayTimeout = 10000;

        /// <summary>
        /// Driver client. It is null after a failed init in setup and after Dispose, and tick and
        /// Dispose test for that before using it.
        /// </summary>
        RCU.RCUClient dev;
        /// <summary>
        /// Trouble map of this node, also exposed through Troubles; reset2Unknown clears all of its
        /// troubles first.
        /// </summary>
        TroubleMap trouble_map;
        /// <summary>
        /// Counts down from cStartupDelayTimeout in tick. Once it is at or below zero the startup
        /// check stops running.
        /// </summary>
        int startupTimer;
        /// <summary>
        /// While true, bubbling drops Trace and Value messages. It is set in the constructor and on
        /// every Online event and cleared only at the end of update, so the first status after
        /// connecting is applied without being reported as changes from the unknown values.
        /// </summary>
        bool unknown_state;

        /// <summary>
        /// The base constructor gets a null name; setup assigns Name from the configuration.
        /// </summary>
        public Device(Group parent, DMConf.Device conf) : base(parent, null)
        {
            // Group must be set before the logger, which is created as a child of Group.Logger.
            this.Group = parent;
            Logger = new LogNode(Group.Logger, "Device");
            trouble_map = new TroubleMap(this);
            Troubles = trouble_map;

            Online = false;
            startupTimer = cStartupDelayTimeout;
            unknown_state = true;

            device_missed_trouble = new TroubleSource(this, eTroubleID.DeviceMissed, DMRating.Alarm);
            device_type_missmatch_trouble = new TroubleSource(this, eTroubleID.DeviceTypeMissmath, DMRating.Alarm);

            // The lambda captures this and reads the ComplexState leaf when RatingValue invokes
            // it. That leaf is only created later in setup, so the predicate must not run before
            // setup finishes.
            integral_rating = new RatingValue(this, eTroubleID.ComplexRatingNotOk, () => ComplexState.Value.Equals(DM.ComplexState.On));

            // setup runs last because it assigns Conf and creates the leaves, children and driver
            // client that the rest of the class uses.
            setup(conf);
        }

        public override eNodeType Type { get { return eNodeType.Object; } }
        public Group Group { get; private set; }

        public DMConf.Device Conf { get; private set; }
        public TelemetryList Telemetry { get; private set; }
        /// <summary>
        /// Forwards to the driver client, so it needs dev to be non-null.
        /// </summary>
        public bool Active { get { return dev.Active; } set { dev.Active = value; } }
        public DeviceCard DeviceCard { get; private set; }
        /// <summary>
        /// True если с устройством установлена связь
        /// </summary>
        public bool Online { get; private set; }
        public enum eActiveKit { None, Kit1, Kit2 }
        /// <summary>
        /// Set in update from the two kit states, with kit1 taking precedence when both report
        /// Active. It is reset to None by the Offline event.
        /// </summary>
        public eActiveKit ActiveKit { get; private set; }
        public iLogNode Logger { get; private set; }

        public Rating IntegralRating { get { return integral_rating.Value; } }

        /// <summary>
        /// The setter returns early on an equal rating, so repeated values send nothing. The old
        /// rating is cloned before assignment so ComplexRatingHandler can compare old and new. A
        /// ValueMessage and then a ComplexRatingChanged trace are bubbled, and both are dropped
        /// while unknown_state is true.
        /// </summary>
        public Rating Value
        {
            get { return integral_rating.Value; }
            set
            {
                if (integral_rating.Value.Equals(value))
                    return;
                Rating os = integral_rating.Value.clone();
                integral_rating.Value = value;
                bubbling(new ValueMessage(this, integral_rating.Value.ToString()));

                this.DMRating = NodeStuff.ComplexRatingHandler(os, value);
                bubbling(new TraceMessage(eTraceID.ComplexRatingChanged, this, integral_rating.Value));
            }
        }

        // MAIN
        public TroubleSource device_missed_trouble;
        /// <summary>
        /// Set by checkDeviceType: active when a configured CID or VID differs from the handshake
        /// device card, cleared when the configured ones match.
        /// </summary>
        public TroubleSource device_type_missmatch_trouble;
        /// <summary>
        /// Overall rating read through Value and IntegralRating; the Value setter is the only path
        /// in this class that writes it.
        /// </summary>
        RatingValue integral_rating;

        // Солдаты
        public Leaf<Rating> ComplexRating;
        public Leaf<LinkState> Link;
        public KitStatus Kit1;
        public KitStatus Kit2;
        public Leaf<Mode> Mode;
        public Leaf<bool> RC;
        public Leaf<ComplexState> ComplexState;
        public SupplyState Supply1;
        public SupplyState Supply2;
        public Enviroment Enviroment;

        /// <summary>
        /// Logs and bubbles a trace carrying user_tag before the command is sent. The driver's
        /// completion callback bubbles a second trace only for a non-Ok result, then calls
        /// completer, if given, with FullName and whatever result code came back. No
        /// control-permission check is made here.
        /// </summary>
        public void setMode(RCU.ComplexStatus.eMode mode, AsyncResult completer = null, object user_tag = null)
        {
            LogStuff.msg(Logger, eLogType.Info, "Отправка команды переключения режима ", mode.ToString());
            bubbling(new TraceMessage(mode, this, DMRating.Norm) { Tag = user_tag });
            dev.mode(mode, (_, rc) =>
            {
                if (rc != RCU.eCompleteResultCode.Ok)
                    bubbling(new TraceMessage(rc, this) { Tag = user_tag });
                if (completer != null)
                    completer(FullName, rc);
            });
        }

        /// <summary>
        /// False если не смог выполнить из-за ограничений прав
        /// </summary>
        public bool control(RCU.eCommand cmd, AsyncResult completer = null, object user_tag = null)
        {
            // EmergencyContact is gated only by the emergency flag, and every other command only
            // by the free-control flag. A refused command returns false with no log, trace, driver
            // call or completer call.
            bool free_ctrl;
            bool emerg_ctrl;
            this.getControlStatus(out free_ctrl, out emerg_ctrl);

            if (cmd == RCU.eCommand.EmergencyContact && emerg_ctrl == false)
                return false;
            if (cmd != RCU.eCommand.EmergencyContact && free_ctrl == false)
                return false;

            LogStuff.msg(Logger, eLogType.Info, "Отправка команды ", cmd.ToString());
            bubbling(new TraceMessage(cmd, this, DMRating.Norm) { Tag = user_tag });
            // As in setMode, completer receives FullName and the result code on every completion,
            // and a trace is bubbled only when the code is not Ok. A true return only means the
            // command was handed to the driver.
            dev.control(cmd, (_, rc) =>
            {
                if (rc != RCU.eCompleteResultCode.Ok)
                    bubbling(new TraceMessage(rc, this) { Tag = user_tag });
                if (completer != null)
                    completer(FullName, rc);
            });
            return true;
        }

        public override void tick(int dt)
        {
            // The countdown runs only while the timer is positive, so this check can raise the
            // missed-device trouble at most once per Device. The Online event clears it later.
            if (startupTimer > 0)
            {
                startupTimer -= dt;
                // The test includes zero, so a timer that lands exactly on zero also raises the
                // trouble.
                if (startupTimer <= 0 && Online == false)
                    device_missed_trouble.Active = true;
            }

            // The startup countdown above runs even without a driver, so a failed init still ends
            // in device_missed_trouble.
            if (dev == null)
                return; // NOTE: падает!

            dev.tick(dt);
            Telemetry.tick(dt);
        }

        public override string getValue()
        {
            return Value.ToString();
        }

        public override void bubbling(Message msg)
        {
            // Messages of any other type are always forwarded to the parent group.
            if (unknown_state && (msg.Type == Message.eType.Trace || msg.Type == Message.eType.Value))
                return;

            Parent.bubbling(msg);
        }

        void setup(DMConf.Device cfg)
        {
            // Conf is assigned first because the SupplyState and Enviroment children below are
            // built from its SupplyA, SupplyB and Enviroment sections.
            Conf = cfg;

            // Core properties
            Name = cfg.Name;
            Title = cfg.Title;
            Text = cfg.Text;

            // Logger
            Logger.Name = Name;
            FullName = NodeStuff.buildFullName(this);

            // Telemetry
            Telemetry = new TelemetryList(this, cfg.TelemetryList);

            ComplexRating = new Leaf<Rating>(this, "rating", NodeStuff.ComplexRatingHandler,
                deep_reset_value: Rating.Unknown);
            ComplexRating.Title = "Complex rating";

            Link = new Leaf<LinkState>(this, "Link", NodeStuff.LinkStateHandler,
                deep_reset_value: LinkState.Offline);
            Link.Title = "Link";
            Link.TroubleAdapter = new LinkValue(Link, eTroubleID.ComplexLinkNotOk, DMRating.Unknown);

            // Kit numbers 1 and 2 select the ComplexKit1 or ComplexKit2 trace ID in
            // KitStatus.Value.
            Kit1 = new KitStatus(this, "kit1", 1);
            Kit2 = new KitStatus(this, "kit2", 2);

            Mode = new Leaf<Mode>(this, "Mode",
                handler: NodeStuff.ComplexModeHandler);
            Mode.Title = "Mode";
            // The adapter reports ComplexNonRemoteMode. In addition, update folds Alarm into the
            // rating whenever Mode is not RemoteControl.
            Mode.TroubleAdapter = new ModeValue(Mode, eTroubleID.ComplexNonRemoteMode, DMRating.Alarm);

            // RC is a good-state flag (remote control available) that counts as a fault when it is
            // false, so the handler is given the inverted value; the trouble adapter inverts it too.
            RC = new Leaf<bool>(this, "RC", handler: (_, news) => NodeStuff.BoolHandler(!news, FailAction.Alarm));
            RC.Title = "RC";
            RC.TroubleAdapter = new BoolValue(RC, eTroubleID.ComplexRCFail,
                DMRating.Unknown, FailAction.Alarm, actve_when: true);

            ComplexState = new Leaf<ComplexState>(this, "ComplexState",
                handler: NodeStuff.ComplexStateHandler);
            ComplexState.Title = "Complex state";

            // A null SupplyA, SupplyB or Enviroment section makes that child optional with default
            // settings.
            Supply1 = new SupplyState(this, "supply1", Conf.SupplyA, 1);
            Supply2 = new SupplyState(this, "supply2", Conf.SupplyB, 2);

            Enviroment = new Enviroment(this, Conf.Enviroment);

            // Device
            dev = new RCU.RCUClient();
            dev.Logger.Parent = Logger;
            dev.AutoUpdateTimeout = (int)Conf.OverrideRefreshTimeMs.Value;
            dev.ConnectionDropThreshold = (int)Conf.OverrideLinkFailThresold.Value;
            dev.LinhDegradationThresold = (int)Conf.OverrideLinkDegradationThresold.Value;
            // The handler is attached before init, so any event raised during init already reaches
            // driverOnEvent. Dispose detaches it again.
            dev.onEvent += new Action<RCU.iRCUClient, RCU.eRCUClientEvent>(driverOnEvent);
            // If init fails, dev becomes null and the device keeps running without a driver: tick
            // skips driver and telemetry, and the startup countdown still runs.
            if (dev.init(cfg.NetPath, Group.Service.Net, SystemUser.Instance, "noname") == false)
            {
                Logger.write(null, eLogType.Error, "Ошибка при инициализации драйвера интерфейса");
                dev = null;
            }
        }

        void driverOnEvent(RCU.iRCUClient drv, RCU.eRCUClientEvent eve)
        {
            switch (eve)
            {
                // Offline clears the link, active kit and ratings, bubbles LinkDeviceOffline, then
                // resets every child. Because Value is set to Unknown first, the Value assignment
                // inside reset2Unknown sends nothing more. unknown_state is left unchanged, so
                // after at least one update the offline trace reaches the parent.
                case RCU.eRCUClientEvent.Offline:
                    Online = false;
                    ActiveKit = eActiveKit.None;
                    Link.Value = LinkState.Offline;
                    Value = Rating.Unknown;
                    this.DMRating = DMRating.Unknown;
                    bubbling(new TraceMessage(eTraceID.LinkDeviceOffline, this, DMRating.Alarm));
                    reset2Unknown();
                    break;
                // LinkDeviceOnline is bubbled before unknown_state is set. It therefore passes
                // unless no complete update has happened since construction or the previous
                // Online. device_missed_trouble is cleared here whether or not the startup timeout
                // has run out.
                case RCU.eRCUClientEvent.Online:
                    Online = true;
                    Link.Value = LinkState.Online;
                    bubbling(new TraceMessage(eTraceID.LinkDeviceOnline, this, DMRating.Norm));
                    unknown_state = true;
                    device_missed_trouble.Active = false;
                    break;
                case RCU.eRCUClientEvent.Warning:
                    Link.Value = LinkState.Degradation;
                    bubbling(new TraceMessage(eTraceID.LinkDeviceDegradation, this, DMRating.Warn));
                    break;
                // Each driver status report goes through update, which also ends the unknown
                // state.
                case RCU.eRCUClientEvent.Updated:
                    update(drv.Status);
                    break;
                case RCU.eRCUClientEvent.Handshake:
                    // DeviceCard is stored even when the check below finds it null or mismatched.
                    this.DeviceCard = dev.DeviceCard;
                    checkDeviceType(dev.DeviceCard);
                    break;
            }
        }

        void update(RCU.ComplexStatus st)
        {
            ComplexRating.Value = new Rating(st.rating);
            RC.Value = st.RC;
            Supply1.update(st.supply1);
            Supply2.update(st.supply2);
            Enviroment.update(st.env);
            // trace must run before ComplexState and Mode are assigned. It compares the previous
            // leaf values with the new status, so after the assignment it would see no difference.
            trace(st);
            Kit1.update(st.kit1);
            Kit2.update(st.kit2);
            ComplexState.Value = new ComplexState(st.state);
            Mode.Value = new Mode(st.mode);

            // If both kits report Active, kit1 wins; if neither does, ActiveKit is None.
            if (st.kit1.state == RCU.ComplexStatus.eKitState.Active)
                ActiveKit = eActiveKit.Kit1;
            else if (st.kit2.state == RCU.ComplexStatus.eKitState.Active)
                ActiveKit = eActiveKit.Kit2;
            else ActiveKit = eActiveKit.None;

            // r starts at Ok and each condition is folded in with Rating.Worse: an offline link or
            // a state other than On adds Unknown, a mode other than RemoteControl adds Alarm, and
            // the reported complex rating is folded in last. For example, with link Online, mode
            // RemoteControl, state On and reported rating R, the result is Rating.Worse(Ok, R).
            Rating r = Rating.Ok;
            if (Link.Value.Equals(LinkState.Offline))
                r = Rating.Worse(r, Rating.Unknown);
            if (Mode.Value.Equals(DM.Mode.RemoteControl) == false)
                r = Rating.Worse(r, Rating.Alarm);
            if (ComplexState.Value.Equals(DM.ComplexState.On) == false)
                r = Rating.Worse(r, Rating.Unknown);
            r = Rating.Worse(r, ComplexRating.Value);

            // Value bubbles its messages here while unknown_state is still true, so on the first
            // update after construction or Online they are dropped. Clearing the flag last ends
            // that silent period.
            Value = r;
            this.DMRating= r.asDMRank();
            unknown_state = false;
        }

        /// <summary>
        /// Bubbles a trace only for a change between the incoming status and the current leaf
        /// values. A switch to On is reported as ComplexOn1 or ComplexOn2 when the previous state
        /// was On1Action or On2Action, and as ComplexOn otherwise. Off gives a ComplexOff warning,
        /// and the transitional action states give no trace.
        /// </summary>
        void trace(RCU.ComplexStatus st)
        {
            // trace the differences
            Mode m = new Mode(st.mode);
            if (Mode.Value.Equals(m) == false)
                bubbling(new TraceMessage(m, this));
            ComplexState s = new ComplexState(st.state);
            if (ComplexState.Value.Equals(s) == false)
            {
                TraceMessage tr = null;
                switch (s.Value)
                {
                    case DM.ComplexState.eComplexState.Off:
                        tr = new TraceMessage(eTraceID.ComplexOff, this, DMRating.Warn);
                        break;
                    case DM.ComplexState.eComplexState.On:
                        if (ComplexState.Value.Value == DM.ComplexState.eComplexState.On1Action)
                            tr = new TraceMessage(eTraceID.ComplexOn1, this, DMRating.Norm);
                        else if (ComplexState.Value.Value == DM.ComplexState.eComplexState.On2Action)
                            tr = new TraceMessage(eTraceID.ComplexOn2, this, DMRating.Norm);
                        else tr = new TraceMessage(eTraceID.ComplexOn, this, DMRating.Norm);
                        break;
                    case DM.ComplexState.eComplexState.On1Action:
                    case DM.ComplexState.eComplexState.On2Action:
                    case DM.ComplexState.eComplexState.OffAction:
                        break;
                }
                if (tr != null)
                    bubbling(tr);
            }
        }

        void checkDeviceType(DeviceCard dc)
        {
            // A null card is only logged; the type-mismatch trouble keeps its previous state.
            if (dc == null)
            {
                Logger.write(this, eLogType.Error, "Ошибка при проверке типа устройства.");
                return;
            }

            bool ok = true;
            // Only configured identifiers are checked, and CID and VID mismatches each bubble
            // their own trace. For example, a configured CID of 5 against a card CID of 7 gives
            // the text "Conf.CID:5 != Net.CID:7".
            if (Conf.CID != null)
                if (dc.CID != Conf.CID.Value)
                {
                    ok = false;
                    var tmp = new System.Text.StringBuilder()
                        .Append("Conf.CID:").Append(Conf.CID)
                        .Append(" != ")
                        .Append("Net.CID:").Append(dc.CID);
                    bubbling(new TraceMessage(eTraceID.DeviceTypeMissmath, this, DMRating.Alarm, tmp.ToString()));
                }
            if (Conf.VID != null)
                if (dc.VID != Conf.VID.Value)
                {
                    ok = false;
                    var tmp = new System.Text.StringBuilder()
                        .Append("Conf.VID:").Append(Conf.VID)
                        .Append(" != ")
                        .Append("Net.VID:").Append(dc.VID);
                    bubbling(new TraceMessage(eTraceID.DeviceTypeMissmath, this, DMRating.Alarm, tmp.ToString()));
                }
            // Active if either check failed; cleared when every configured check passes or when
            // none is configured.
            device_type_missmatch_trouble.Active = ok == false; // result
        }

        /// <summary>
        /// Clears all troubles on the map first, then returns every leaf and child to its unknown
        /// state. Finally it sets the integral rating to Unknown through Value, which bubbles only
        /// if the rating differed and unknown_state is false.
        /// </summary>
        public override void reset2Unknown()
        {
            trouble_map.resetAllTroubles();
            ComplexRating.reset2Unknown();
            Kit1.reset2Unknown();
            Kit2.reset2Unknown();
            Mode.reset2Unknown();
            RC.reset2Unknown();
            ComplexState.reset2Unknown();
            Supply1.reset2Unknown();
            Supply2.reset2Unknown();
            Enviroment.reset2Unknown();

            Value = Rating.Unknown;
        }

        /// <summary>
        /// Nulling each reference after release makes a repeated call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (dev != null)
            {
                dev.onEvent -= driverOnEvent;
                dev.Dispose();
                dev = null;
            }
            if (Telemetry != null)
            {
                Telemetry.Dispose();
                Telemetry = null;
            }
        }
    }

    // --------------------------------------

    public class Enviroment : Node
    {
        Rating state;
        TroubleMap tmap;
        /// <summary>
        /// Raised by update while the controller reports invalid data, but only when the
        /// environment section was configured.
        /// </summary>
        public TroubleSource missed_enviroment_controller_trouble;

        public Enviroment(Device dev, DMConf.Enviroment env) : base(dev, "Env")
        {
            // A null section marks the environment as optional and substitutes
            // DMConf.Enviroment.Default, so the leaf handlers below always have settings to read.
            Valid = false;
            if (env == null)
            {
                Optional = true;
                env = DMConf.Enviroment.Default;
            }
            else
            {
                Optional = false;
            }
            this.Conf = env;
            Title = "Enviroment";

            tmap = new TroubleMap(this);
            Troubles = tmap;

            missed_enviroment_controller_trouble = new TroubleSource(this, eTroubleID.MissedEnviromentController, DMRating.Warn);

            // Each failure leaf takes its FailAction from Conf, and the same setting is passed to
            // its BoolValue trouble adapter.
            SmokeSensorFail = new Leaf<bool>(this, "SmokeSensor",
                handler: (_, news) => NodeStuff.BoolHandler(news, Conf.SmokeSensorFail));
            SmokeSensorFail.Title = "Smoke Sensor";
            SmokeSensorFail.TroubleAdapter = new BoolValue(SmokeSensorFail, eTroubleID.EnvSmokeSensorFail, DMRating.Unknown, Conf.SmokeSensorFail);

            MovementSensorFail = new Leaf<bool>(this, "MovementSensor",
                handler: (_, news) => NodeStuff.BoolHandler(news, Conf.MovementSensorFail));
            MovementSensorFail.Title = "Movement Sensor";
            MovementSensorFail.TroubleAdapter = new BoolValue(MovementSensorFail, eTroubleID.EnvMovementSensorFail, DMRating.Unknown, Conf.MovementSensorFail);

            AC1Fail = new Leaf<bool>(this, "AC1Fail",
                handler: (_, news) => NodeStuff.BoolHandler(news, Conf.AC1Fail));
            AC1Fail.Title = "AC1 Fail";
            AC1Fail.TroubleAdapter = new BoolValue(AC1Fail, eTroubleID.EnvAC1Fail, DMRating.Unknown, Conf.AC1Fail);

            AC2Fail = new Leaf<bool>(this, "AC2Fail",
                handler: (_, news) => NodeStuff.BoolHandler(news, Conf.AC2Fail));
            AC2Fail.Title = "AC2 Fail";
            AC2Fail.TroubleAdapter = new BoolValue(AC2Fail, eTroubleID.EnvAC2Fail, DMRating.Unknown, Conf.AC2Fail);

            LightBarrierFailed = new Leaf<bool>(this, "LightBarrier",
                handler: (_, news) => NodeStuff.BoolHandler(news, Conf.LightFail));
            LightBarrierFailed.Title = "Light Barrier";
            LightBarrierFailed.TroubleAdapter = new BoolValue(LightBarrierFailed, eTroubleID.EnvLightBarrierFail, DMRating.Unknown, Conf.LightFail);

            // LightBarrierEnable is informational: its handler is ConstNormHandler and it gets no
            // trouble adapter.
            LightBarrierEnable = new Leaf<bool>(this, "LightEnable", handler: NodeStuff.ConstNormHandler<bool>);
            LightBarrierEnable.Title = "Light Enable";

            // The temperature is checked against Conf.TempRange, and the same Min and Max are
            // passed to the RangeValue adapter.
            TempSensor = new Leaf<double>(this, "TempSensor",
                handler: (_, news) => NodeStuff.RangeHandler(news, Conf.TempRange, Conf.TempSensorFail));
            TempSensor.Title = "Temp Sensor";
            TempSensor.TroubleAdapter = new RangeValue(TempSensor, eTroubleID.EnvTempSensorFail, DMRating.Unknown, Conf.TempRange.Min, Conf.TempRange.Max, Conf.TempSensorFail);
        }

        public DMConf.Enviroment Conf { get; private set; }
        public override eNodeType Type { get { return eNodeType.Module; } }
        public bool Optional { get; private set; }
        public bool Valid { get; private set; }

        public Rating Value
        {
            get { return state; }
            set { }
        }

        public readonly Leaf<bool> SmokeSensorFail;
        public readonly Leaf<bool> MovementSensorFail;
        public readonly Leaf<bool> AC1Fail;
        public readonly Leaf<bool> AC2Fail;
        public readonly Leaf<bool> LightBarrierFailed;
        public readonly Leaf<bool> LightBarrierEnable;
        public readonly Leaf<double> TempSensor;

        public void update(RCU.ComplexStatus.Enviroment s)
        {
            var status = s.status;

            // The reset runs only on a change from valid to invalid. Valid starts false, so a
            // controller that is invalid from the start never triggers it, and a run of invalid
            // reports resets only once.
            if (this.Valid != s.valid)
                if (s.valid == false)
                    reset2Unknown();
            Valid = s.valid;

            if (Optional == false)
                missed_enviroment_controller_trouble.Active = s.valid == false;

            // Leaves and DMRating change only while data is valid; otherwise they keep the values
            // left by the last update or reset.
            if (Valid)
            {
                SmokeSensorFail.Value = status.HasFlag(RCU.ComplexStatus.EnviromentStatus.SmokeSensor);
                MovementSensorFail.Value = status.HasFlag(RCU.ComplexStatus.EnviromentStatus.MovementSensor);
                LightBarrierFailed.Value = status.HasFlag(RCU.ComplexStatus.EnviromentStatus.LightBarrierFailed);
                LightBarrierEnable.Value = status.HasFlag(RCU.ComplexStatus.EnviromentStatus.LightBarrierEnable);
                AC1Fail.Value = status.HasFlag(RCU.ComplexStatus.EnviromentStatus.ACFail1);
                AC2Fail.Value = status.HasFlag(RCU.ComplexStatus.EnviromentStatus.ACFail2);
                TempSensor.Value = (s.valid) ? s.temperature : Conf.TempRange.Min;

                // Starts at Norm and folds in each child's DMRating with DMRating.Worse.
                DMRating r = DMRating.Norm;
                foreach (var i in Items)
                    r = DMRating.Worse(r, i.DMRating);
                this.DMRating = r;
            }
        }

        public override string getValue()
        {
            return this.DMRating.ToString();
        }

        public override void tick(int dt)
        {
        }

        /// <summary>
        /// Also sets Valid to false, so a later invalid report is not treated as a change and does
        /// not reset again.
        /// </summary>
        public override void reset2Unknown()
        {
            SmokeSensorFail.reset2Unknown();
            MovementSensorFail.reset2Unknown();
            AC1Fail.reset2Unknown();
            AC2Fail.reset2Unknown();
            LightBarrierFailed.reset2Unknown();
            LightBarrierEnable.reset2Unknown();
            TempSensor.reset2Unknown();

            this.DMRating = DMRating.Unknown;
            Valid = false;
        }
    }

    public class SupplyState : Node
    {
        Rating state;
        int number;

        public SupplyState(Device dev, string name, DMConf.SupplyState cfg, int number) : base(dev, name)
        {
            this.number = number;
            Valid = false;
            if (cfg == null)
            {
                Optional = true;
                cfg = DMConf.SupplyState.Default;
            }
            else
            {
                Optional = false;
            }
            this.Conf = cfg;
            state = Rating.Unknown;
            Troubles = new TroubleMap(this);
            Title = "Supply state";

            // Number 1 tags the troubles with Supply1State; any other number uses Supply2State.
            eTroubleValueDict tag = (number == 1) ? eTroubleValueDict.Supply1State : eTroubleValueDict.Supply2State;

            ACFail = new Leaf<bool>(this, "ACFail",
              handler: (_, news) => NodeStuff.BoolHandler(news, Conf.ACFail));
            ACFail.Title = "AC Fail";
            ACFail.TroubleAdapter = new BoolValue(ACFail, eTroubleID.SupACFail, DMRating.Unknown, Conf.ACFail, value_tags: new[] { tag });

            BatteryLow = new Leaf<bool>(this, "BatteryLow",
              handler: (_, news) => NodeStuff.BoolHandler(news, Conf.BatteryLow));
            BatteryLow.Title = "Battery Low";
            BatteryLow.TroubleAdapter = new BoolValue(BatteryLow, eTroubleID.SupBatteryLow, DMRating.Unknown, Conf.BatteryLow, value_tags: new[] { tag });

            DCLow = new Leaf<bool>(this, "DCLow",
              handler: (_, news) => NodeStuff.BoolHandler(news, Conf.DCLow));
            DCLow.Title = "DC Low";
            DCLow.TroubleAdapter = new BoolValue(DCLow, eTroubleID.SupDCLow, DMRating.Unknown, Conf.DCLow, value_tags: new[] { tag });

            s24V = new Leaf<bool>(this, "Supply24VFail",
              handler: (_, news) => NodeStuff.BoolHandler(news, Conf.Supply24VFail));
            s24V.Title = "24V fail";
            s24V.TroubleAdapter = new BoolValue(s24V, eTroubleID.Sup24VFail, DMRating.Unknown, Conf.Supply24VFail, value_tags: new[] { tag });
        }

        public override eNodeType Type { get { return eNodeType.Module; } }
        public DMConf.SupplyState Conf { get; private set; }
        public bool Optional { get; private set; }
        public bool Valid { get; private set; }

        public Rating Value
        {
            get { return state; }
            set { }
        }

        public readonly Leaf<bool> ACFail;
        public readonly Leaf<bool> BatteryLow;
        public readonly Leaf<bool> DCLow;
        public readonly Leaf<bool> s24V;

        public void update(RCU.ComplexStatus.SupplyState s)
        {
            // Every invalid report resets all leaves and then overrides the Unknown that
            // reset2Unknown set: an optional supply ends at Norm and a configured one at Unknown.
            if (s.HasFlag(RCU.ComplexStatus.SupplyState.Valid) == false)
            {
                Valid = false;
                state = Rating.Unknown;
                reset2Unknown();
                this.DMRating = Optional ? DMRating.Norm : DMRating.Unknown;
                return;
            }

            Valid = true;
            ACFail.Value = s.HasFlag(RCU.ComplexStatus.SupplyState.ACFail);
            DCLow.Value = s.HasFlag(RCU.ComplexStatus.SupplyState.DCLow);
            BatteryLow.Value = s.HasFlag(RCU.ComplexStatus.SupplyState.BatteryLow);
            s24V.Value = s.HasFlag(RCU.ComplexStatus.SupplyState.s24V);
            // Starts at Norm and folds in each child's DMRating with DMRating.Worse, as Enviroment
            // does.
            DMRating r = DMRating.Norm;
            foreach (var i in Items)
                r = DMRating.Worse(r, i.DMRating);
            this.DMRating = r;
        }

        public override string getValue()
        {
            return state.ToString();
        }

        public override void tick(int dt)
        {
        }

        public override void reset2Unknown()
        {
            ACFail.reset2Unknown();
            DCLow.reset2Unknown();
            BatteryLow.reset2Unknown();
            s24V.reset2Unknown();

            this.DMRating = DMRating.Unknown;
        }
    }

    //--------------------------------------------

    public class KitStatus : Node
    {
        Rating rating;
        KitState state;
        int num;

        public KitStatus(Device dev, string name, int n) : base(dev, name)
        {
            Title = "Kit status";
            rating = Rating.Unknown;
            num = n;

            // The kit state is informational: its handler is ConstNormHandler and it has no
            // trouble adapter.
            KitState = new Leaf<KitState>(this, "KitState", NodeStuff.ConstNormHandler<KitState>)
            {
                Title = "Kit state",
                TroubleAdapter = null
            };
        }

        public override eNodeType Type { get { return eNodeType.Module; } }

        public readonly Leaf<KitState> KitState;

        public Rating Value
        {
            get { return rating; }
            // Equal ratings are ignored. A change bubbles a ValueMessage, sets DMRating through
            // asDMRank and bubbles ComplexKit1 for kit 1 or ComplexKit2 for any other number.
            set
            {
                if (rating.Equals(value))
                    return;
                rating = value;
                bubbling(new ValueMessage(this, rating.ToString()));
                this.DMRating = rating.asDMRank();
                bubbling(new TraceMessage(num == 1 ? eTraceID.ComplexKit1 : eTraceID.ComplexKit2, this, rating));
            }
        }

        public void update(RCU.ComplexStatus.KitStatus s)
        {
            KitState.Value = new KitState(s.state);
            Value = new Rating(s.rating);
        }

        public override string getValue()
        {
            return rating.ToString();
        }

        public override void tick(int dt)
        {
        }

        public override void reset2Unknown()
        {
            KitState.reset2Unknown();

            // The rating is assigned directly rather than through the Value setter, so a reset
            // bubbles no value or trace message.
            rating = Rating.Unknown;
            this.DMRating = DMRating.Unknown;
        }
    }
}
