/*
 * Dialog content for choosing an avatar. The user browses for a bitmap, JPEG or PNG file, and
 * files smaller than 50×50 px are refused with an error. Accepted paths go to the AvatarsModel in
 * the DataContext. Save calls _QuitMyWnd with true, while Close and Escape call it without an
 * argument, and the opener reads the outcome to keep or drop the edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using CxControls;
using System.Windows.Threading;


namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for AvatarsControl.xaml
    /// </summary>
    public partial class AvatarsControl : UserControl
    {
        public AvatarsControl()
        {
            InitializeComponent();
        }

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            if (this._IsMyWndReady())
                this._QuitMyWnd();
        }

        private void saveBt_Click(object sender, RoutedEventArgs e)
        {
            if (this._IsMyWndReady())
                this._QuitMyWnd(true);
        }

        private void searchImage_Click(object sender, RoutedEventArgs e)
        {
            AvatarsModel model = this.DataContext as AvatarsModel;
            if (model != null)
            {

                System.Windows.Forms.OpenFileDialog d = new System.Windows.Forms.OpenFileDialog();
                d.Filter = "Obrázek (*.bmp, *.jpg, *.jpeg, *.png)|*.bmp;*.jpg;*.jpeg;*.png";
                d.CheckPathExists = true;
                d.ValidateNames = true;
                if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string fileName = d.FileName;
                    // The file is opened only to read its size and is disposed before the model
                    // gets the path, which releases the file lock that Image.FromFile holds.
                    // Either side under 50 px rejects it, so 120×40 fails.
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(fileName))
                    {
                        if (img.Width < 50 || img.Height < 50)
                        {
                            _Extensions._ShowAsMessageBox(this.searchImage, "Chyba",
                            "Vložený obrázek je příliš malý. Minimální velikost obrázku je 50x50 px." + Environment.NewLine +
                            "(doporučená minimální velikost je alespoň 86x86 px)",
                            new CxButton[] { CxButton.OK },
                            CxMessageIcons.Error,
                            ParkingMode.TargetBottom);
                            return;
                        }
                    }
                    // Reached only for images that are at least 50 px in both dimensions.
                    model.CreteAvatarFromImage(fileName);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With initial focus on Close, a key that activates the focused button cancels rather
            // than saves.
            this.closeBt.Focus();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Handled first, so Escape is consumed even when no host window is ready to end.
                e.Handled = true;
                if (this._IsMyWndReady())
                    this._QuitMyWnd();
            }
        }
    }
}
