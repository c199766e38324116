/*
 * Opens avatar editing from the edit button. An AvatarsControl sharing the same AvatarsModel is
 * shown as a bubble anchored at the button, and the model is told to save or cancel depending on
 * the result.
 */
using System.Windows;
using System.Windows.Controls;
using CxControls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for CurrentUser.xaml
    /// </summary>
    public partial class CurrentUser : UserControl
    {
        public CurrentUser()
        {
            InitializeComponent();
        }

        private void editBtn_Click(object sender, RoutedEventArgs e)
        {
            AvatarsModel model = this.DataContext as AvatarsModel;
            if (model != null)
            {
                AvatarsControl adrs = new AvatarsControl();
                adrs.DataContext = model;
                adrs.Margin = new Thickness(-1, -1, -1, -1);

                FrameworkElement placeHolder = sender as Button;

                object dialogResult = adrs._ShowAsDialogBub(placeHolder, ParkingMode.TargetBottom);


                // Any non-null dialog result saves the selected avatar, and null cancels the edit.
                if (dialogResult != null)
                {
                    model.SaveSelectedAvatar();
                }
                else
                {
                    model.CancelEdit();
                }
            }
        }
    }
}
