/*
 * The to-do tasks of the shown days (ToDoTaskSummaryEmbededFormModel) with the detail of the
 * chosen task below the list.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.FormsEmbeded
{
    public partial class ToDoTaskSummaryEmbededForm : UserControl
    {
        public ToDoTaskSummaryEmbededForm()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ToDoTaskSummaryEmbededFormModel)?.Close();
        }
    }
}
