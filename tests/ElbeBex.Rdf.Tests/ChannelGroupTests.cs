using Xunit;

namespace ElbeBex.Rdf.Tests
{
  public class ChannelGroupTests
  {
    /// <summary>
    /// The export's groups dialog (RdfUdpExportItemViewModel.SelectGroup) opened on an export with no
    /// groups: a group can be added, its mask follows its channel boxes' actions, and it can be removed.
    /// </summary>
    [Fact]
    public void GroupsAreAddedSetFromTheirBoxesAndRemoved()
    {
      var dialog = new RdfChannelGroupViewModel { GroupId = new ushort[0] };
      Assert.True(dialog.CanAddNew);

      var group = dialog.AddNew();
      group.CheckDirection(2);
      group.CheckDirection(5);
      group.UncheckDirection(2);
      Assert.Equal(0x20, group.GroupId);

      dialog.RemoveItem(group);
      Assert.Empty(dialog.Items);
      Assert.True(dialog.CanAddNew);
    }
  }
}
