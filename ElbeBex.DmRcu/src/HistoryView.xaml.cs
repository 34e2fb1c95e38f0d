using System.Windows.Controls;

namespace ElbeBex.DmRcu
{
   /// <summary>
   /// Логика взаимодействия для HistoryView.xaml
   /// </summary>
   public partial class HistoryView : UserControl
   {
      public HistoryView()
      {
         InitializeComponent();
      }
   }
}
