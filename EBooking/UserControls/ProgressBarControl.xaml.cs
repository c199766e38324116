/*
 * Progress of a long task of the working-hours editor (IProgressBarModel in DataContext): its
 * title, its subtitle and a running bar.
 */
using System.Windows.Controls;

namespace EBooking.UserControls
{
    public partial class ProgressBarControl : UserControl
    {
        public ProgressBarControl()
        {
            InitializeComponent();
        }
    }
}
