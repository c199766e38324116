/*
 * Dedicated print window: a PDF preview of the PrintMainModel in its DataContext with print, send
 * e-mail, send SMS and close buttons. The send buttons only record the choice in the model's Result
 * and hide the window, which ends ShowDialog; the opener then sends and closes the window.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using EBooking.Print;

namespace EBooking.FormsEmbeded
{
    public partial class PrintWindow : Window
    {
        public PrintWindow()
        {
            this.InitializeComponent();
            this.DataContextChanged += (sender, e) =>
            {
                var model = e.NewValue as PrintMainModel;
                if (model != null)
                {
                    // Loaded after the preview has subscribed to the model (it does so through the
                    // dispatcher as well), so the first template already refreshes the preview.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.DataContext == model)
                        {
                            if (PrintLayoutModel.HeaderColumnsItemsControlActualWidthService == null)
                            {
                                // The same fixed print width as the print panel uses.
                                PrintLayoutModel.HeaderColumnsItemsControlActualWidthService = () => 720;
                            }
                            model.Init(this.Dispatcher, Observable.Never<object>());
                            model.Load();
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
            };
        }

        private void printButton_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as PrintMainModel;
            if (model != null)
            {
                model.RefreshDataByTemplate();
                this.pdfviewControl.Print(null);
            }
        }

        private void sendEmailButton_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(PrintResult.Email);
        }

        private void sendSmsButton_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(PrintResult.Sms);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Finish(PrintResult.Close);
        }

        private void Finish(PrintResult result)
        {
            var model = this.DataContext as PrintMainModel;
            if (model != null)
            {
                model.Result = result;
            }
            this.Hide();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.pdfviewControl.Close();
        }
    }
}
