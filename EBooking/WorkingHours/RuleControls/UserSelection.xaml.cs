/*
 * Pairs an empty selection view with a model holding a user array and the chosen user. Both are
 * plain settable properties, and nothing ties SelectedUser to Users.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.WorkingHours.RuleControls
{
    /// <summary>
    /// Interaction logic for UserSelection.xaml
    /// </summary>
    public partial class UserSelection : UserControl
    {
        public UserSelection()
        {
            InitializeComponent();
        }
    }

    public class UserSelectionModel
    {
        public cz.valvivex.com.EBooking.User SelectedUser
        {
            get;
            set;
        }
        public cz.valvivex.com.EBooking.User[] Users
        {
            get;
            set;
        }
    }
}
