/*
 * Window view that adds no behavior of its own to the hamburger-menu window base it inherits.
 */
using System.Windows;
using System.Windows.Controls;
using ElbeBex.View;
using MahApps.Metro.Controls;

namespace ElbeBex.Mds
{
	public class MdsWindowView : HamburgerWindowView
	{
		#region Constructors

		public MdsWindowView()
		{
		}

		#endregion
	}
}
