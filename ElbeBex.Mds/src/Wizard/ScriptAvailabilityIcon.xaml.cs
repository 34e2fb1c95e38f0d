namespace ElbeBex.Mds.Wizard {
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ScriptAvailabilityIcon.xaml
  /// </summary>
  public partial class ScriptAvailabilityIcon : UserControl {
    /// <summary>
    /// Loads the XAML layout and must stay the first statement in this constructor.
    /// </summary>
    public ScriptAvailabilityIcon() {
      this.InitializeComponent();
    }
  }
}
