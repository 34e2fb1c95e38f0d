/*
 * Maps a string key to an array of doubles, with no added members.
 */
using System.Collections.Generic;
using LiveCharts.Wpf;

namespace ElbeBex.RcuV2
{
  public class SeriesData : Dictionary<string, double[]>
  {
  }
}
