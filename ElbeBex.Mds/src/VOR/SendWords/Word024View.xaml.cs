/*
 * Empty view class for word 024 that takes everything from ControlsGroupView.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.Mds.VOR.SendWords
{
	public class Word024View : ControlsGroupView
	{
		public Word024View()
		{
		}
	}
}
