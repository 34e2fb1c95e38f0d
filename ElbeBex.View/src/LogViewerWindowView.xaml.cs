namespace ElbeBex.View
{
    using System.Windows;
    using System.Windows.Controls;

    using Caliburn.Micro;

    using MahApps.Metro.Controls;

    /// <summary>
    /// Логика взаимодействия для LogViewerWindowView.xaml
    /// </summary>
    public partial class LogViewerWindowView
    {
        /// <summary>
        /// Создает экземпляр <see cref="LogViewerWindowView"/>.
        /// </summary>
        public LogViewerWindowView()
        {
            // This builds the controls declared in XAML, including the DataGrid whose rows Export
            // reads.
            InitializeComponent();
        }
    }
}
