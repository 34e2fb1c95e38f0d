/*
 * A screen shown as a shell tab; the shell saves and matches its Id.
 */
using Caliburn.Micro;

namespace ElbeBex.Scripts
{
	public interface ITabContent : IScreen
	{
		string Id { get; }
		string IconName { get; }
	}
}
