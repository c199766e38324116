/*
 * The to-do tasks panel of the active patient over the ActivePatientToDoTasksModel in DataContext:
 * the labels of the patient's open tasks.
 */
using System.Windows.Controls;

namespace EBooking.UserControls
{
    public partial class ActivePatientToDoTasks : UserControl
    {
        public ActivePatientToDoTasks()
        {
            InitializeComponent();
        }
    }
}
