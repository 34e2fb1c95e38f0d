/*
 * Contract of a driver connected by a device path. Config, telemetry, antenna type, self-control
 * and file upload are awaited calls, while state, targets, frames and the pelengator number each
 * pair a current value with an observable of its changes.
 */
using System;
using System.Threading.Tasks;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public interface IRdfDriver: INetService, ElbeBex.UrbNet.IAsyncDisposable
	{
        Task Connect(string devicePath);

        RdfState CurrentState { get; }
        IObservable<RdfState> OnStateChanged { get; }

        RdfTarget[] CurrentTargets { get; }
        IObservable<RdfTargetAction> OnTargetAction { get; }
        RdfTargetFrame[] GetFrames();
        IObservable<RdfTargetFrame> OnFrameAdd { get; }

        Task<RdfTelemetry> ReadTelemetry();

        int PelengatorNumber { get; }
        IObservable<int> PelengatorNumberChanged { get; }

        Task<RdfConfig> ReadConfig();
        Task WriteConfig(RdfConfig value);

        Task<AntennTypeEnum> GetAntennType();

        Task<IRdfSelfControlData> GetSelfControlState();

        Task RunSelfControl();

        Task<IRdfFileUpload> GetFileUploadIfc();
    }
}
