/*
 * Shows one time segment as a bar labelled with its begin and end times, and passes clicks on to
 * the host as events. The bar has three looks: normal, hover and active. Active switches between
 * normal and active, and the hover look applies only while the bar is not active. The cancel and
 * plus labels change their backgrounds as press feedback and raise their events when the button is
 * released. The label text is worked out from the segment data in the constructor and after that
 * only in RefreshAppearance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using cz.valvivex.com.EBooking;


namespace EBooking.Forms {
    /// <summary>
    /// Interaction logic for TimeSegVElement.xaml
    /// </summary>
    public partial class TimeSegVElement : UserControl {
        /// <summary>
        /// segBrush is the bar's normal fill and also the hover fill of both buttons. The highlight
        /// brush fills the active bar and a pressed button.
        /// </summary>
        SolidColorBrush segBrush = new SolidColorBrush(Color.FromRgb(102, 155, 236));
        SolidColorBrush segHighLightBrush = new SolidColorBrush(Color.FromRgb(193, 214, 247));
        SolidColorBrush segMouseOverBrush = new SolidColorBrush(Color.FromRgb(134, 176, 240));

        public event EventHandler TimeSegmentActivated;
        public event EventHandler TimeSegmentCancelClicked;
        public event EventHandler TimeSegmentClick;
        public event EventHandler TimeSegmentPlusClicked;

        /// <summary>
        /// Tracks which look the bar shows. The hover handlers check it so that hovering never
        /// undoes the active look.
        /// </summary>
        bool isActive = false;

        private TimeSegmentDef segmentData;
        public TimeSegmentDef SegmentData { get { return segmentData; } }

        public TimeSegVElement(TimeSegmentDef dSeg) 
        {
            InitializeComponent();
            segmentData = dSeg;
            segmentTimeLabel.Content = getTimeIntervalLabel();
            segmentArea.Background = segBrush;
        }
        
        /// <summary>
        /// Returns early when the state is unchanged, so TimeSegmentActivated fires only on the
        /// change to active and a repeat click raises nothing. Deactivation raises no event.
        /// </summary>
        public void Active(bool mode) { 
            if (mode == isActive) return;
            isActive = mode;
            if (mode) 
            {
                segmentArea.Background = segHighLightBrush;
                segmentTimeLabel.Foreground = new SolidColorBrush(Color.FromRgb(60, 92, 117));
                segmentTimeLabel.FontWeight = FontWeights.Bold;
                // The active bar is 220 wide, and the cancel button at 194 sits inside its right
                // end (194 + 24 = 218).
                segmentCancelBt.Margin = new Thickness(194, 0, 0, 2);
                segmentArea.Width = 220;
                if(TimeSegmentActivated != null) TimeSegmentActivated(this, null);
            } 
            else 
            {
                segmentArea.Background = segBrush;
                segmentTimeLabel.Foreground = Brushes.White;
                segmentTimeLabel.FontWeight = FontWeights.DemiBold;
                // The inactive and hover layouts keep the cancel button 2 pixels past the bar's
                // right edge: width 160 puts it at 162, and width 170 puts it at 172.
                segmentCancelBt.Margin = new Thickness(162, 0, 0, 2);
                segmentArea.Width = 160;
            }
        }

        public void AddButtonDisplay(bool mode) 
        { 
            if(mode)
            {
                segmentPlusBt.Visibility = System.Windows.Visibility.Visible;
                // 52 fits the 26-high bar with its 2 margin plus the 22-high bottom-aligned plus
                // button with its 2 margin (26 + 2 + 22 + 2).
                this.Height = 52;
            }
            else
            {
                segmentPlusBt.Visibility = System.Windows.Visibility.Hidden;
                this.Height = 30;
            }
        }

        /// <summary>
        /// The label is computed only here and in the constructor, so call this after the segment's
        /// times change.
        /// </summary>
        public void RefreshAppearance()
        {
            segmentTimeLabel.Content = getTimeIntervalLabel();
        }

        /// <summary>
        /// Pads one-digit values with a leading zero: 7 gives "07" while 12 stays "12".
        /// </summary>
        string formatTimeFigure(int num) {
            string figure = num.ToString();
            if (num < 10) { figure = "0" + figure; }
            return figure;
        }

        /// <summary>
        /// Hours 8, minutes 5 and hours 9, minutes 30 give "08:05 - 09:30".
        /// </summary>
        string getTimeIntervalLabel() 
        {
            string startTime = formatTimeFigure(segmentData.BeginTime.Hours) + ":" + formatTimeFigure(segmentData.BeginTime.Minutes);
            string endTime = formatTimeFigure(segmentData.EndTime.Hours) + ":" + formatTimeFigure(segmentData.EndTime.Minutes);
            return startTime + " - " + endTime;
        }
        
        /// <summary>
        /// This handler sits on the grid, so left presses on the bar and the buttons bubble up to
        /// it unless they are marked handled. Such a press can raise TimeSegmentClick as well as
        /// running its own handler.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(TimeSegmentClick != null) TimeSegmentClick(this, null);
        }
         
        private void segmentArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button activates the bar; only a caller's Active(false) returns it to
            // normal.
            Active(true);
        }

        private void segmentArea_MouseEnter(object sender, MouseEventArgs e)
        {
            if (isActive) return;
            segmentArea.Background = segMouseOverBrush;
            segmentCancelBt.Margin = new Thickness(172, 0, 0, 2);
            segmentArea.Width = 170;
        }

        private void segmentArea_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the same values as the inactive branch of Active; keep the two in step.
            if (isActive) return;
            segmentArea.Background = segBrush;
            segmentCancelBt.Margin = new Thickness(162, 0, 0, 2);
            segmentArea.Width = 160;
        }

        private void segmentCancelBt_MouseEnter(object sender, MouseEventArgs e) {

            segmentCancelBt.Background = segBrush;
        }

        private void segmentCancelBt_MouseLeave(object sender, MouseEventArgs e) {

            segmentCancelBt.Background = Brushes.Transparent;
        }

        private void segmentCancelBt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            segmentCancelBt.Background = segHighLightBrush;
        }

        /// <summary>
        /// The event is raised on release; the pressed highlight stays until the mouse leaves the
        /// button.
        /// </summary>
        private void segmentCancelBt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {

            if (TimeSegmentCancelClicked != null) TimeSegmentCancelClicked(this, null);
        }

        private void segmentPlusBt_MouseEnter(object sender, MouseEventArgs e) {

            segmentPlusBt.Background = segBrush;
        }

        private void segmentPlusBt_MouseLeave(object sender, MouseEventArgs e) {

            segmentPlusBt.Background = Brushes.Transparent;
        }

        private void segmentPlusBt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

            segmentPlusBt.Background = segHighLightBrush;
        }

        private void segmentPlusBt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {

            if (TimeSegmentPlusClicked != null) TimeSegmentPlusClicked(this, null);
        }
    }
}
