namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Interaction logic for GroupGainEditorView.xaml
    /// </summary>
    public partial class GroupGainEditorView
    {
        /// <summary>
        /// Caliburn.Micro binds the buttons named Start, Close and Cancel to same-named view model
        /// methods.
        /// </summary>
        public GroupGainEditorView()
        {
            this.InitializeComponent();
        }
    }
}
