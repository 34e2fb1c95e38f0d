using System.Linq;
using Tormeno.Net;
using Tormeno.Net.Desc.DSL.Lens;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Service.Diag;
using Xunit;

namespace ElbeBex.Diag.Tests
{
    /// <summary>
    /// The tile map of the shipped DMS description as DiagWindowViewModel.Open builds it: the lens
    /// model of the symbol (its tile styles are WPF and left out) beside the diagnostic tree. The
    /// tile views place each tile in its parent's grid (X, Y, W, H in GridW x GridH) and enter a
    /// tile through its portal, the child on another layer.
    /// </summary>
    [Collection("net")]
    public class TileMapTests
    {
        [Fact]
        public void The_DMS_groups_lie_apart_in_the_panel_grid_and_each_opens_onto_its_linked_objects()
        {
            var net = CauseTests.CreateNet();
            try
            {
                var symbols = new SymbolLibrary(net.Library);
                var symbol = symbols.findAllDiagnosticsSymbol(new DeviceCard((int)WellKnownDevice.DMS)).Single().Value;
                var model = Model.fromSymbol(symbol, null, null);
                model.ExceptionLog.defferedThrow();
                using var diag = new DiagSymbol(symbols, new Library(net.Library), symbol, "5");

                var panel = model.Root;
                var cells = panel.Childs.Select(g => (g.LayoutOption.Position.X, g.LayoutOption.Position.Y)).ToList();
                Assert.Equal(4, cells.Distinct().Count());
                Assert.All(panel.Childs, g => Assert.True(g.LayoutOption.Rect.Right <= panel.LayoutOption.Grid.Width
                    && g.LayoutOption.Rect.Bottom <= panel.LayoutOption.Grid.Height && g.LayoutOption.Size.Width > 0));
                foreach (var group in panel.Childs)
                {
                    var inside = group.openPortal();
                    Assert.NotNull(inside);
                    Assert.NotEqual(group.Layer, inside.Layer);
                    var node = (DiagSymbolNode)diag.Root.getChildByName(group.Name).getChildByName(inside.Name);
                    Assert.Equal(4, inside.Childs.Select(o => (o.LayoutOption.Position.X, o.LayoutOption.Position.Y)).Distinct().Count());
                    Assert.All(node.Childs, o => Assert.NotEmpty(((DiagSymbolNode)o).Links));
                }
            }
            finally
            {
                NetManager.Instance.removeNet(net.Name);
            }
        }
    }
}
