/*
 * The to-do tasks of the shown days (ToDoTaskSummaryEmbededFormModel) with the detail of the
 * chosen task below the list. A row's check box marks its task done by hand and saves it at once.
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

        private void DoneCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as ToDoTaskSummaryEmbededFormModel;
            var task = (sender as FrameworkElement)?.DataContext as ToDoTaskPresenter;
            if (model != null && task != null)
            {
                // Done has already set the row's task; selecting the row again takes the editor's
                // copy from it, and the summary's save sends that copy and reloads the list.
                model.SelectedTask = task;
                model.SaveToDoTask();
            }
        }
    }
}
