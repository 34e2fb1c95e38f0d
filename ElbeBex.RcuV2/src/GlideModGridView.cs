/*
 * An empty subclass of ExtendedGridView with a parameterless constructor; all grid behavior comes
 * from the base type.
 */
using CommonKit;
using Net.Services;
using Net.Services.Beacons;
using Net.Services.Drivers.CfgGlideV2;
using Net.Services.Drivers.GlideModRev3;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public class GlideModGridView : ExtendedGridView
    {
        public GlideModGridView()
        {
        }
    }
}
