namespace ElbeBex.Mds
{
    /// <summary>
    ///     Interaction logic for LogViewerView.xaml
    /// </summary>
    public partial class LogViewerView 
    {
        /// <summary>
        /// Loads the layout defined in LogViewerView.xaml.
        /// </summary>
        public LogViewerView()
        {
            InitializeComponent();
        }
    }
}
