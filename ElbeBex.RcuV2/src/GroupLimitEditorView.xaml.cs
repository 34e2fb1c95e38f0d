namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Interaction logic for GroupLimitEditorView.xaml
    /// </summary>
    public partial class GroupLimitEditorView
    {
        /// <summary>
        /// Caliburn.Micro binds the buttons named Start, Close and Cancel to same-named view model
        /// methods.
        /// </summary>
        public GroupLimitEditorView()
        {
            this.InitializeComponent();
        }
    }
}
