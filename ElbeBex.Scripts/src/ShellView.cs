namespace ElbeBex.Scripts
{
	/// <summary>
	/// The view Caliburn finds for ShellViewModel by name: the shell window.
	/// </summary>
	public class ShellView : ShellWindow
	{
	}
}
