using MahApps.Metro.Controls;
using System.Windows;

namespace ElbeBex.Rdf
{
	public partial class UploadFileView : MetroWindow
	{
	}
}
