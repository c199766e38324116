/*
 * Builds the small WPF panels the calendar shows for appointments. InfoToolTipEventArgs hands a
 * ready-made element, and optionally its appointment, to an event handler. InfoSegmentArrow lists
 * the appointments lying outside the visible part of a segment. InfoAppointment fills read-only
 * detail fields and collapses rows that stay empty. InfoInsert loads an appointment into editable
 * inputs and, on Save, validates them before closing its window with the backing appointment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalendarCntlTypes;

using System.Windows.Threading;
using System.Windows.Interop;
using CxControls;
using CalendarCntl.Contract;

namespace CalendarCntl
{
    /// <summary>
    /// The two-argument constructor chains to the one-argument one before it sets Appointment.
    /// VisualHeaderDate is set by neither constructor and stays null unless the caller assigns it.
    /// </summary>
    public class InfoToolTipEventArgs : EventArgs
    {
        public UIElement ToolTip;
        public InfoToolTipEventArgs(UIElement tooltip)
        {
            ToolTip = tooltip;
        }
        public InfoToolTipEventArgs(UIElement tooltip, VisualAppointment app) : this(tooltip)
        {
            Appointment = app;
        }
        public VisualAppointment Appointment { get; set; }
        public VisualDateHeader VisualHeaderDate { get; set; }
    }


    /// <summary>
    /// Interakční logika pro InfoSegmentArrow.xaml
    /// </summary>
    public partial class InfoSegmentArrow : UserControl
    {
        /// <summary>
        /// The Up direction lists the segment's AppsAboveView and any other direction lists
        /// AppsUnderView. Each sequence is reversed before labels are added, so the panel stacks
        /// them in the opposite order to the source.
        /// </summary>
        internal InfoSegmentArrow(VisualSegmentArrow btn) : this()
        {
            var seg = btn.VisualDateSegment;
            IEnumerable<VisualAppointment> apps;
            if (btn.Direction == VisualSegmentArrow.Type.Up)
                apps = seg.AppsAboveView.Reverse();
            else
                apps = seg.AppsUnderView.Reverse();
            foreach (var va in apps)
                AddAppointment(va);
        }
        private InfoSegmentArrow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each appointment becomes one Label with fixed LightSteelBlue and White brushes rather
        /// than CalendarFace values. The padding is 5 left and right and 2 top and bottom.
        /// </summary>
        private void AddAppointment(VisualAppointment vap)
        {
            Label lb = new Label();
            lb.Background = Brushes.LightSteelBlue;
            lb.Foreground = Brushes.White;
            lb.Padding = new Thickness(5, 2, 5, 2);
            lb.Content = vap.ToShortInfo();
            StackPanel.Children.Add(lb);
        }
    }

    /// <summary>
    /// Interakční logika pro InfoAppointment.xaml
    /// </summary>
    public partial class InfoAppointment : UserControl
    {
        internal InfoAppointment(VisualAppointment va) : this()
        {
            // The backslash keeps the colon a literal separator, giving text such as 08:30 -
            // 09:15.
            Time.Text = va.BeginTime.ToString(@"hh\:mm") + " - " + va.EndTime.ToString(@"hh\:mm");
            // The "###,#" format groups thousands with the current culture's separator, so 1500
            // minutes shows as 1,500. Because it has only # placeholders, zero minutes yields no
            // digits and the text becomes "( min.)".
            Duration.Text = "(" + va.Time.TotalMinutes.ToString(@"###,#") + " min.)";
            Name.Text = va.Label;
            CalenName.Text = va.VisualDateSegment.CalendarName;
            Activity.Text = va.Activity;
            Notice.Text = va.Note;
            // The icon is set only for appointments that are not free. Free ones keep whatever
            // source the XAML gives.
            if (!va.FreeAppointment)
                Icon.Source = DrawingEx.IconFromEmbededRes(@"Images.appointment-timed.png");
            PacientPicture.Source = null;
            CalenPlace.Text = "";
            Kontakt.Text = "";


            // Each row is hidden together with its label when its value is empty, so the panel
            // shows only the filled rows.
            if (PacientPicture.Source == null) PacientPicture.Visibility = Visibility.Collapsed;
            if (Notice.Text == "")
            {
                LabelNotice.Visibility = Visibility.Collapsed;
                Notice.Visibility = Visibility.Collapsed;
            }
            if (CalenPlace.Text == "")
            {
                LabelCalenPlace.Visibility = Visibility.Collapsed;
                CalenPlace.Visibility = Visibility.Collapsed;
            }
            if (Kontakt.Text == "")
            {
                LabelKontakt.Visibility = Visibility.Collapsed;
                Kontakt.Visibility = Visibility.Collapsed;
            }
        }

        private InfoAppointment()
        {
            InitializeComponent();
        }

    }

    /// <summary>
    /// Interakční logika pro InfoInsert.xaml
    /// </summary>
    public partial class InfoInsert : UserControl
    {
        /// <summary>
        /// Backing Appointment
        /// </summary>
        VisualAppointment Appointment;

        public InfoInsert()
        {
            InitializeComponent();
        }

        internal InfoInsert(IAppointment a) : this()
        {
            // The `as` cast leaves Appointment null when the passed appointment is some other
            // IAppointment type, and Save then passes that null on.
            Appointment = a as VisualAppointment;
            Pacient.Value = a.Label;
            Date.Value = a.Date;
            BeginTime.Value = a.BeginTime;
            EndTime.Value = a.EndTime;
            Activity.Value = a.Activity;
            // The activity input offers a fixed list of three choices, whatever value the
            // appointment already holds.
            Activity.Enum = new IoEnumList(new string[] {
                @"Vstupní prohlídka", @"Výstupní prohlídka", @"Akutní ošetření" });
            Notice.Value = a.Note;

            Color.Value = a.Color;
            // The default is LightSteelBlue, matching the numbered AppointmentColor entries in
            // CalendarFace.
            Color.Default = Colors.LightSteelBlue;


            var smti = new MyFaceItem("Red", "Červený face");
            var smti1 = new MyFaceItem("Green", "Zelený face");
            var smti2 = new MyFaceItem("#FF123456", "Nějaký face");

            MyFaceItem[] src = { smti, smti1, smti2 };

            // Each MyFaceItem gets its own presenter inside the enum list. TestEnum.Presenter is a
            // separate presenter built without an item, and the free-text input is hidden so only
            // the listed faces can be chosen.
            IoEnumList lst = new IoEnumList();
            TestEnum.Presenter = new MyFacePresenter();
            TestEnum.IsInputVisible = false;
            
            foreach (var icor in src)
            {

                MyFacePresenter ctr = new MyFacePresenter(icor);
                lst.Add(new IoEnumItem(icor, null, ctr));
            }
            TestEnum.Enum = lst;
        }



        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            this._QuitMyWnd();
        }

        /// <summary>
        /// The first element returned by _IoCheck receives focus and the window stays open. Only
        /// when it returns nothing is _QuitMyWnd called with the backing appointment.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var fe = this._IoCheck().FirstOrDefault();
            if (fe != null)
            {
                fe.Focus();
                return;
            }
            this._QuitMyWnd(Appointment);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
