/*
 * A popup menu that ends its hosting window either with the clicked button's name as the result or
 * with an empty string when the mouse leaves it, which the caller treats as no choice.
 */
using CxControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.EServices
{
    /// <summary>
    /// Interaktion-Logik für PendingAppointmentMenu.xaml
    /// </summary>
    public partial class PendingAppointmentMenu : UserControl
    {
        public PendingAppointmentMenu()
        {
            InitializeComponent();
        }

        private void close()
        {
            if (this._IsMyWndReady())
                this._QuitMyWnd(string.Empty, AnimationMode.Background);
        }

        private void CxContent_MouseLeave(object sender, MouseEventArgs e)
        {
            close();
        }

        private void fceBt_Click(object sender, RoutedEventArgs e)
        {
            // The button's x:Name serves as the command, so openPatientBt is the value the caller
            // compares against.
            String commandName = ((Button)sender).Name;
            this._QuitMyWnd(commandName, AnimationMode.Background);
        }
    }
}
