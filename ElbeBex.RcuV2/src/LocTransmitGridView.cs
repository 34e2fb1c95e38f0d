/*
 * Empty subclass: all of its behaviour comes from the ExtendedGridView base.
 */
using System.Windows;
using Caliburn.Micro;
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
  public class LocTransmitGridView : ExtendedGridView
  {
  }
}
