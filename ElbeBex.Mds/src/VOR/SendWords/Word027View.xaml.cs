/*
 * Empty view class for word 027 that takes everything from ControlsGroupView.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Mds.VOR.SendWords
{
	public class Word027View : ControlsGroupView
	{
		public Word027View()
		{
		}
	}
}
