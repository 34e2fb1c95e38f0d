/*
 * Exports a user permission named by ID under UserPermission, so it can be granted;
 * CpxDeviceLink.CheckDevice checks the same ID before offering the editor.
 */
namespace ElbeBex.Cpx
{
    using System.ComponentModel.Composition;
    using System.Xml.Serialization;

    using Caliburn.Micro;

    using ElbeBex.Core;

    [Export(typeof(UserPermission))]
    public class OpenCpxEditorPermission : UserPermission
    {
        public const string ID = "OpenCpxEditorPermission";

        public OpenCpxEditorPermission()
        {
            Name = OpenCpxEditorPermission.ID;
            DisplayName = RS.OpenCpxEditorPermission_OpenCpxEditorPermission_Name;
        }
    }
}
