/*
 * Holds what a database load reports: whether it was binary, and its compile time.
 */
using System;

namespace ElbeBex.UrbNet
{
  public class DbInfo
  {
    public bool IsBinary { get; set; }
    public DateTime DbCompileTime { get; set; }
  }
}
