/*
 * The contacts panel of the active patient over the ActivePatientContactsModel in DataContext.
 * Each row is an ActivePatientContactsItemModel: hovering a row makes it the model's hovered item,
 * which shows the row's SMS, e-mail and copy buttons as the item model decides; the buttons call
 * the item model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.UserControls
{
    public partial class ActivePatientContacts : UserControl
    {
        public ActivePatientContacts()
        {
            InitializeComponent();
        }

        private static ActivePatientContactsItemModel Item(object sender) => ((FrameworkElement)sender).DataContext as ActivePatientContactsItemModel;

        private void Item_MouseEnter(object sender, MouseEventArgs e) => Item(sender)?.SetMouseHoverItemModel();

        private void Item_MouseLeave(object sender, MouseEventArgs e) => Item(sender)?.ClearMouseHoverItemModel();

        private void SmsButton_Click(object sender, RoutedEventArgs e) => Item(sender)?.SentSms();

        private void EmailButton_Click(object sender, RoutedEventArgs e) => Item(sender)?.SentEmail();

        private void CopyButton_Click(object sender, RoutedEventArgs e) => Item(sender)?.Copy();
    }
}
