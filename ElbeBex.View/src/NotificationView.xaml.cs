namespace ElbeBex.View
{
    /// <summary>
    /// Представление для <see cref="NotificationViewModel"/>.
    /// </summary>
    public partial class NotificationView
    {
        public NotificationView()
        {
            InitializeComponent();
        }
    }
}
