/*
 * User permission exported to MEF, whose Name ID the tool link checks to decide availability.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.TraceViewer
{
    [Export(typeof(UserPermission))]
    public class TraceViewerPermission : UserPermission
    {
        public const string ID = "TraceViewerPermission";

        public TraceViewerPermission()
        {
            Name = ID;
            DisplayName = Properties.Resources.TraceViewerToolLink_Display_Name_Tormeno;
        }
    }
}
