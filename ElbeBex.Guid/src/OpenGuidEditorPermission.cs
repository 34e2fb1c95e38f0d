/*
 * Declares, as a MEF export, the user permission for opening the guid editor, with Name fixed to
 * ID and the display name read from RS.
 */
using System;
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Guid
{
    [Export(typeof(UserPermission))]
    public class OpenGuidEditorPermission : UserPermission
    {
        public const string ID = "OpenGuidEditorPermission";

        public OpenGuidEditorPermission()
        {
            Name = ID;
            DisplayName = RS.OpenGuidEditorPermission_OpenGuidEditorPermission_DisplayName;
        }
    }
}
