/*
 * Sends user actions of the "Tormeno" global service through the host's shared TracePublisher.
 * Each method passes its own name as the action name and wraps its extra parameters as named
 * arguments; TracerBase.Trace adds the service name. The publisher looks up the action and each
 * argument name in the description database, so renaming a method or an Arg key without the same
 * change in the database makes that record fail.
 */
using System.Threading.Tasks;

namespace Net.Services.Trace
{
  /// <summary>
  /// User actions of the ElbeBex tools (global service "Tormeno"): each method sends one record
  /// whose action is named like the method; its arguments are named as the parameters.
  /// </summary>
  public class TormenoTracer : TracerBase
  {
    /// <summary>
    /// Must name a global service the description database describes; the base class sends it with
    /// every record.
    /// </summary>
    public const string Service = "Tormeno";

    public TormenoTracer(TracePublisher publisher) : base(publisher, Service)
    {
    }

    public Task PluginStart(string user, string devicePath, string title)
    {
      return Trace(nameof(PluginStart), user, devicePath, Arg("title", title));
    }

    public Task PluginExit(string user, string devicePath, string title)
    {
      return Trace(nameof(PluginExit), user, devicePath, Arg("title", title));
    }

    /// <summary>
    /// A configuration set copied from <paramref name="source"/> to <paramref name="destination"/>;
    /// the device path is null when the destination is a file.
    /// </summary>
    public Task CfgComplexCopy(string user, string devicePath, string source, string destination)
    {
      // With a null devicePath the publisher looks up no device, so the record names no object
      // device.
      return Trace(nameof(CfgComplexCopy), user, devicePath, Arg("source", source), Arg("destination", destination));
    }

    public Task CfgBinaryBackup(string user, string devicePath, string file)
    {
      return Trace(nameof(CfgBinaryBackup), user, devicePath, Arg("file", file));
    }

    public Task CfgBinaryRestore(string user, string devicePath, string file)
    {
      return Trace(nameof(CfgBinaryRestore), user, devicePath, Arg("file", file));
    }

    public Task RCUv2ConfigChanged(string user, string devicePath, string name, string oldValue, string newValue)
    {
      // The old and new values travel as two separate named arguments, so a collector sees both
      // sides of the change.
      return Trace(nameof(RCUv2ConfigChanged), user, devicePath, Arg("name", name), Arg("oldValue", oldValue), Arg("newValue", newValue));
    }

    public Task RCUv2RebootDevice(string user, string devicePath)
    {
      return Trace(nameof(RCUv2RebootDevice), user, devicePath);
    }

    public Task Rdf734AddExport(string user, string devicePath, string name, string settings)
    {
      return Trace(nameof(Rdf734AddExport), user, devicePath, Arg("name", name), Arg("settings", settings));
    }

    public Task Rdf734ChangeExport(string user, string devicePath, string name, string settings)
    {
      return Trace(nameof(Rdf734ChangeExport), user, devicePath, Arg("name", name), Arg("settings", settings));
    }

    public Task Rdf734RemoveExport(string user, string devicePath, string name, string settings)
    {
      return Trace(nameof(Rdf734RemoveExport), user, devicePath, Arg("name", name), Arg("settings", settings));
    }

    /// <summary>
    /// No arguments: the record carries only the action, the user and the device.
    /// </summary>
    public Task Rdf734UpdateChannelConfig(string user, string devicePath)
    {
      return Trace(nameof(Rdf734UpdateChannelConfig), user, devicePath);
    }

    public Task Rdf734CorrectionTableClear(string user, string devicePath)
    {
      return Trace(nameof(Rdf734CorrectionTableClear), user, devicePath);
    }

    public Task Rdf734UploadCorrectionTableFromFile(string user, string devicePath, string file)
    {
      return Trace(nameof(Rdf734UploadCorrectionTableFromFile), user, devicePath, Arg("file", file));
    }
  }
}
