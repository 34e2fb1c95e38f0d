/*
 * Declares empty ExtendedGridView subclasses in two namespaces; each adds no members and only
 * gives a grid view its own type name.
 */
namespace ElbeBex.RcuV2
{
  public class GlideTransmitGridView : ExtendedGridView
  {
  }

  public class LocModGridView : ExtendedGridView
  {
  }

  public class DmeV21TransmitView : ExtendedGridView
  {
  }

  public class GlideControlGridView : ExtendedGridView
  {
  }

  public class FfmChannelsView : ExtendedGridView
  {
  }

}

namespace ElbeBex.RcuV2.FreqControl
{
  public class GlideFreqControlView : ExtendedGridView
  {
  }

  public class LocFreqControlView : ExtendedGridView
  {
  }

}
