using Caliburn.Micro;

namespace ElbeBex.Scripts
{
	/// <summary>
	/// A page of the shell's settings flyout; the Settings conductor keeps every page active.
	/// </summary>
	public interface ISettingsContent : IScreen
	{
	}
}
