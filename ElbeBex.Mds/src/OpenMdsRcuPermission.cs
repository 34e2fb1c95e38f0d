/*
 * MEF-exported user permission whose ID both control-center links check before they open their
 * window.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Mds
{
	[Export(typeof (UserPermission))]
	public class OpenMdsRcuPermission : UserPermission
	{
		public const string ID = "OpenMdsRcuPermission";
		#region Constructors

		public OpenMdsRcuPermission()
		{
			Name = ID;
			DisplayName = "Доступ к центру управления АСКД";
		}

		#endregion
	}
}
