/*
 * Drives a version 5 direction-finder over URB by polling. Each UpdateDirectionTick calls the
 * "mPollPelengListV4" method and feeds the decoded peleng list into a TargetModelV5. It then maps
 * the reply's alarm, switch, mode and self-control fields to an RdfState and publishes it. A
 * failed poll marks the connection down, the state unknown and every target disabled for this
 * pelengator. The model itself serves as the observable for both target actions and added frames.
 */
using System;
using Semver;
using System.Threading;
using System.Threading.Tasks;
using ElbeBex.Core.Common;
using ElbeBex.Rdf.RdfV5;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public class RdfDriverV5 : RdfDriverV3V4,
                               IRdfDriver
    {

        /// <summary>
        /// Fixed model size: 100 channels with up to 16 pelengs each.
        /// </summary>
        private const byte ChannelCount = 100;
        private const byte MaxChannelPelenCount = 16;



        private readonly SemVersion _interfaceVersion;
        private readonly TargetModelV5 _model = new TargetModelV5(ChannelCount, MaxChannelPelenCount);
        /// <summary>
        /// Poll guard: 0 while idle, 1 while a poll is running.
        /// </summary>
        private int _flag;

        public RdfDriverV5(IUrbDriver urb, SemVersion interfaceVersion) : base(urb, interfaceVersion)
        {
            _interfaceVersion = interfaceVersion;
        }

        public override RdfTarget[] CurrentTargets
        {
            get { return _model.GetTargets(); }
        }

        public override IObservable<RdfTargetAction> OnTargetAction
        {
            get { return _model; }
        }

        private readonly object _sync = new object();

        //Выполняет запрос о состоянии
        protected override async Task UpdateDirectionTick()
        {
            if (IsDisposed)
                return;
            // If a poll is still in progress, this tick returns at once; overlapping ticks are
            // skipped, not queued.
            if (Interlocked.CompareExchange(ref _flag, 1, 0) != 0)
                return;

            try
            {
                var result = new SPelengAdvV4(await _urb.Method("mPollPelengListV4").Call());
                // The model is updated before the state is mapped. If UpdateState throws, the
                // catch below then disables all targets that were just updated.
                _model.Update(result.Peleng, PelengatorNumber);
                UpdateState(result);
                // The connection is upgraded only after the reply has been decoded and mapped
                // without an exception.
                UpgradeConnection();
            }
            catch (Exception e)
            {
                DowngradeConnection();
                UpdateUnknwonState();
                // Disables this pelengator's targets so consumers do not keep directions from a
                // failed poll.
                _model.SetAllDisable(PelengatorNumber);
                RequestError.OnError(e);
            }
            finally
            {
                // Resets the guard on success and on failure, so the next tick can poll again.
                Interlocked.Exchange(ref _flag, 0);
            }
        }

        public override RdfTargetFrame[] GetFrames()
        {
            return _model.GetFrames();
        }

        public override IObservable<RdfTargetFrame> OnFrameAdd
        {
            get
            {
                return _model;
            }
        }

        /// <summary>
        /// Returns without publishing once the driver is disposed. It is only called from the try
        /// block of UpdateDirectionTick, so its exception becomes a failed poll there.
        /// </summary>
        private void UpdateState(SPelengAdvV4 result)
        {

            if (IsDisposed)
                return;

            RdfStateEnum state = RdfStateEnum.Unknown;

            // Norm, warning and alarm map to Normal, Warning and Error. Any other value throws,
            // and the calling tick then treats the poll as failed.
            switch (result.IntegralEvaluation)
            {
                case RdfV5.EAlarmStateEnum.EasNorm:
                    state = RdfStateEnum.Normal;
                    break;
                case RdfV5.EAlarmStateEnum.EasWarning:
                    state = RdfStateEnum.Warning;
                    break;
                case RdfV5.EAlarmStateEnum.EasAlarm:
                    state = RdfStateEnum.Error;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A MuDu of 0 means Radio and any other value RadioElectronics. The switch and
            // self-control flags are On only for EssOn and Running.
            CurrentState = new RdfState(RdfConnectionState.Connected,
                                        state,
                                        result.SwitchState == RdfV5.ESwitchStateEnum.EssOn ? RdfSwitchState.On : RdfSwitchState.Off,
                                        result.MuDu == 0 ? RdfWorkModeEnum.Radio : RdfWorkModeEnum.RadioElectronics,
                                        result.SelfControlState == RdfV5.SelfControlStateEnum.Running
                                            ? RdfSelfControlState.On
                                            : RdfSelfControlState.Off);
            // Pushes the new state to StateSubject subscribers after CurrentState is set.
            StateSubject.OnNext(CurrentState);
        }
    }
}
