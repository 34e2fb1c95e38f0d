using System;
using Net.Services.Beacons;

namespace Net.Services.Trace
{
  /// <summary>
  /// Records each configuration write of a driver with the trace server, under the user who is
  /// working now.
  /// </summary>
  public class AutoCfgTracer : IObserver<CfgRecordAction>
  {
    private readonly CfgTracer _tracer;
    private readonly Func<string> _userName;

    public AutoCfgTracer(CfgTracer tracer, Func<string> userName)
    {
      _tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));
      _userName = userName ?? throw new ArgumentNullException(nameof(userName));
    }

    public void OnNext(CfgRecordAction value)
    {
      _tracer.ComplexFolderUpdateRecord(_userName(), value.DevicePath, value.Record, value.Record);
    }

    public void OnError(Exception error)
    {
    }

    public void OnCompleted()
    {
    }
  }
}
