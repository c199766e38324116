/*
 * Detail of a to-do task (ToDoTaskDetailUCModel): its fields, the appointment that resolved it and
 * the save and cancel buttons, which the model carries out.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.UserControls
{
    public partial class ToDoTaskDetailUC : UserControl
    {
        public ToDoTaskDetailUC()
        {
            InitializeComponent();
        }

        private ToDoTaskDetailUCModel Model => DataContext as ToDoTaskDetailUCModel;

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Model?.SaveBtnLogic();
        }

        private void StornoButton_Click(object sender, RoutedEventArgs e)
        {
            Model?.StornoBtnLogic();
        }

        private void TaskAppLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Model?.TaskAppLabelClicked();
        }
    }
}
