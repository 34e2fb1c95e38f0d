namespace ElbeBex.Mds.Wizard {
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ScriptResultIcon.xaml
  /// </summary>
  public partial class ScriptResultIcon : UserControl {
    /// <summary>
    /// Loads the XAML layout and must stay the first statement in this constructor.
    /// </summary>
    public ScriptResultIcon() {
      this.InitializeComponent();
    }
  }
}
