/*
 * Supplies the method that turns an X-axis value into its label text.
 */
namespace ElbeBex.Scripts
{
	public interface IChartsCollection
	{
		string XAxisFormatter(double arg);
	}
}
