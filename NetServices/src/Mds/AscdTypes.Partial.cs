using Tormeno.Net.Desc;

namespace Net.Services.ASCD
{
  public partial class SArincBlockCommand
  {
    /// <summary>The words of the block command, in the order they are sent.</summary>
    public DescArray<SArincSingleWordWithDelay> NextWords
    {
      get { return new DescArray<SArincSingleWordWithDelay>((ArrayInstance)Item("NextWords"), a => new SArincSingleWordWithDelay(a)); }
    }
  }

  public partial class BArincWordCustom
  {
    /// <summary>The word as the 32-bit bitfield it is.</summary>
    public new BitfieldInstance GetInstance()
    {
      return (BitfieldInstance)_instance;
    }
  }
}
