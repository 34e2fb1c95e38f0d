/*
 * Immutable bundle that ties a target action to a device path and a pelengator number. All three
 * are set once in the constructor, and the null annotations are not checked at run time.
 */
using JetBrains.Annotations;

namespace ElbeBex.Rdf {
  public class RdfExportTargetAction {
    /// <summary>
    /// Путь к системмному объекту устройства
    /// </summary>
    [NotNull]
    public string DevicePath { get; private set; }
    [NotNull]
    public RdfTargetAction RdfTargetAction { get; private set; }
    public int PelengatorNumber { get; private set; }

    public RdfExportTargetAction([NotNull]string devicePath, [NotNull]RdfTargetAction rdfTargetAction, int pelengatorNumber) {
      DevicePath = devicePath;
      RdfTargetAction = rdfTargetAction;
      PelengatorNumber = pelengatorNumber;
    }
  }
}
