/*
 * Declares the tile states and an interface for a tile's icon and enabled flag.
 */
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.Diag
{
	public enum StateEnum
	{
		Alarm,
		Unknown,
		Warning,
		Ok
	}

	public interface ITileContent
	{
		string IconName { get; set; }

		bool IsEnabled { get; set; }
	}
}
