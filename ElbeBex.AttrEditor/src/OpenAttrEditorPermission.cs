/*
 * Permission exported for user management. Its ID is what AttrEditorDeviceLink checks before
 * offering the editor to a user.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.AttrEditor
{
	[Export(typeof(UserPermission))]
	public class OpenAttrEditorPermission : UserPermission
	{
		public const string ID = "OpenAttrEditorPermission";

		public OpenAttrEditorPermission()
		{
			Name = ID;
			DisplayName = RS.OpenAttrEditorPermission_OpenAttrEditorPermission_DisplayName;
		}
	}
}
