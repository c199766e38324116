/*
 * Starts a calendar synchronization when the button is clicked, but only if the DataContext is an
 * EservicesModel; with any other DataContext, including null, the click does nothing. The model is
 * given a callback that shows the outcome as a message box with a single OK button and adds the
 * error icon only when the result is not successful.
 */
using CxControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EBooking.EServices
{
    /// <summary>
    /// Interaktion-Logik für EServicesList.xaml
    /// </summary>
    public partial class EServicesList : UserControl
    {
        IDisposable msgboxSubscription;

        public EServicesList()
        {
            InitializeComponent();

            DataContextChanged += (s, dce) => {
            };
            Unloaded += EServicesList_Unloaded;
        }

        private void bShowNew_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CxButton_Click(object sender, RoutedEventArgs e)
        {
            var eservModel = DataContext as EservicesModel;
            if (eservModel != null)
            {
                Action<MessageBoxInfo> messageAction = (messageInfo) =>
                {
                    this._ShowAsMessageBox(messageInfo.Title,
                        new Label { Content = messageInfo.Message }, new[] { CxButton.OK },
                        messageInfo.IsSuccessful ? null : CxMessageIcons.Error);
                };
                // The control's Dispatcher is passed along with the action, so whoever holds this
                // info also has the dispatcher of the control that will show the message.
                var msgBoxInfo = new DispatchedMessageBoxInfo(Dispatcher, messageAction);
                // No result comes back from this call; the message box appears only when the model
                // invokes the action it was given.
                eservModel.SynchronizeCalendarClick(msgBoxInfo);
            }
        }

        private void EServicesList_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
