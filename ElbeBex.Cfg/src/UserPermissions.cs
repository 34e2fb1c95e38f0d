/*
 * Exports three user permissions through MEF. Each one uses its ID constant as its Name and takes
 * its display name from the localized resources.
 */
using ElbeBex.Core;
using System.ComponentModel.Composition;

namespace ElbeBex.Cfg
{
    [Export(typeof(UserPermission))]
    public class OpenCfgEditorPermission : UserPermission
    {
        /// <summary>
        /// CfgComplexDeviceLink passes this constant to IAuthService.Accept, so it must stay equal
        /// to the Name set below, which it does because Name is assigned from it.
        /// </summary>
        public const string ID = "OpenCfgEditorPermission";

        public OpenCfgEditorPermission()
        {
            Name = ID;
            DisplayName = RS.OpenCfgEditorPermission_OpenCfgEditorPermission_DisplayName;
        }
    }

    [Export(typeof(UserPermission))]
    public class ViewWeakConfigPermission : UserPermission
    {
        public const string ID = "ViewWeakConfigPermission";

        public ViewWeakConfigPermission()
        {
            Name = ID;
            DisplayName = RS.ViewWeakConfigPermission_ViewWeakConfigPermission_DisplayName;
        }
    }

    [Export(typeof(UserPermission))]
    public class ViewImportConfigPermission : UserPermission
    {
        public const string ID = "ViewImportConfigPermission";

        public ViewImportConfigPermission()
        {
            Name = ID;
            DisplayName = RS.ViewImportConfigPermission_ViewImportConfigPermission_DisplayName;
        }
    }
}
