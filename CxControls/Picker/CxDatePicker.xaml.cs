/*
 * Shows a month grid of day labels with a week-number column, and several instances can be chained
 * into a multi-month strip in which the primary calendar holds the selected date, the view mode
 * and the events for the whole chain. Each non-primary calendar derives its month from the
 * previous one plus one month. Refresh therefore cascades forward through NextCalendar, and
 * setActiveLabels then marks the selected day and the active range (work week, week, 14 days or
 * month) across every linked grid. Day clicks, the arrows, the mouse wheel, the month popup and
 * the today button all change the master's SelectedDayDate and raise SelectDate or ChangeMonth on
 * the master. A primary calendar must be reachable backwards through PreviousCalendar, because
 * getMaster walks that chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CxLibrary;

namespace CxControls.Picker
{
    public partial class CxDatePicker : UserControl
    {
        /// <summary>
        /// Signature shared by both events; the date is either the selected day or the calendar's
        /// new display date.
        /// </summary>
        public delegate void ChangeEventCallback(object sender, DateTime date);

        /// <summary>
        /// Raised only on the master in two cases: when SelectedDayDate moves to another month
        /// number, and when an arrow click changes the month without moving the selection. The
        /// sender is the calendar where the change started.
        /// </summary>
        public event ChangeEventCallback ChangeMonth;
        /// <summary>
        /// Raised on the master through lableClickCore after day clicks, arrows, wheel, popup and
        /// the today button; in picker mode a day click raises it on the clicked calendar itself
        /// instead.
        /// </summary>
        public event ChangeEventCallback SelectDate;

        #region Fields

        /// <summary>
        /// Used through getMaster(): labelIsSelectedChanged creates a fresh timer on the master
        /// each time a day other than today is selected, and its tick hides the day-distance label.
        /// </summary>
        private DispatcherTimer calendarMatrixLabelTimer;
        /// <summary>
        /// Display date of this grid; only its year and month choose the month shown, and refresh
        /// replaces it from the previous calendar when there is one.
        /// </summary>
        private DateTime date;
        /// <summary>
        /// Labels of the grid in row-major order, eight per row: index 0 of each row is the
        /// week-number label, and indexes 1 to 7 are Monday to Sunday.
        /// </summary>
        private List<LabelOfDay> daysList;
        private bool isPickerMode;
        private bool isPrimary;
        /// <summary>
        /// Cache filled by getMaster on its first call and never cleared afterwards, so a grid
        /// relinked to another chain keeps the master it found first.
        /// </summary>
        private CxDatePicker masterReference;
        private CxDatePicker nextCalendar;
        private CxDatePicker previousCalendar;
        /// <summary>
        /// Last clicked or auto-selected label, kept on the master.
        /// </summary>
        private LabelOfDay selectedLabel;
        /// <summary>
        /// Year 1, January 1 means nothing has been selected yet: refresh auto-selects today on the
        /// master only while the master's value is still this.
        /// </summary>
        private DateTime selectedDayDate = new DateTime(1, 1, 1);
        /// <summary>
        /// How many days setActiveLabels highlights, always read from the master. 5 activates
        /// Monday to Friday of the selected week, 7 the whole week, 14 a window starting at
        /// FirstDayForViewMode, and 31 the selected month.
        /// </summary>
        private int viewMode = 5;
        /// <summary>
        /// Start of the 14-day window used when ViewMode is 14.
        /// </summary>
        private DateTime firstDayForViewMode = new DateTime(1, 1, 1);

        #endregion

        /// <summary>
        /// Default is Visible; non-primary calendars hide todayButton directly in the IsPrimary
        /// setter rather than through this property.
        /// </summary>
        public static readonly DependencyProperty TodayButtonVisibilityProperty =
            DependencyProperty.Register(
                "TodayButtonVisibility",
                typeof(Visibility),
                typeof(CxDatePicker),
                new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Creates a standalone primary calendar with no neighbours.
        /// </summary>
        public CxDatePicker() : this(true, null, null)
        {
        }

        /// <summary>
        /// Order matters here. PreviousCalendar must be set before date is derived from it, and
        /// daysList must be filled by init before any refresh. DataContext must hold the model
        /// before NextCalendar is set, because that setter refreshes and reads week numbers from
        /// the model.
        /// </summary>
        public CxDatePicker(bool isPrim, CxDatePicker previous, CxDatePicker next)
        {
            InitializeComponent();

            PreviousCalendar = previous;
            IsPrimary = isPrim;
            if (!isPrim)
            {
                // Only the primary calendar opens the month popup, so secondary ones drop the
                // label's tooltip.
                monthLabel.ToolTip = null;
            }

            // A follower shows the month after its predecessor; the primary starts on today's
            // date.
            date = previous != null ? previous.Date.AddMonths(1) : DateTime.Now.Date;
            // Capacity for six rows of eight labels: one week-number cell plus seven days.
            daysList = new List<LabelOfDay>(6 * 8);
            init();
            DataContext = new CxDatePickerModel();
            NextCalendar = next;

            // Wheel and popup handlers are wired here; day-label handlers are wired by init.
            MouseWheel += CxDatePicker_MouseWheel;
            popup1.Opened += popup1_Opened;

            // The final refresh covers the default constructor, where NextCalendar stays null and
            // its setter therefore does nothing.
            refresh();
        }

        #region Properties

        public DateTime Date => date;

        /// <summary>
        /// Replacing the list changes what refresh and setActiveLabels iterate over, so a new list
        /// must keep the eight-per-row order that init builds.
        /// </summary>
        public List<LabelOfDay> DaysList
        {
            get { return daysList; }
            set { daysList = value; }
        }

        /// <summary>
        /// Setting true switches the control to the picker layout through morfToPicker; setting
        /// false only stores the flag.
        /// </summary>
        public bool IsPickerMode
        {
            get { return isPickerMode; }
            set
            {
                isPickerMode = value;
                morfToPicker();
            }
        }

        public CxDatePicker NextCalendar
        {
            get
            {
                return nextCalendar;
            }
            set
            {
                if (nextCalendar != value)
                {
                    nextCalendar = value;
                    // When the chain is cut after this grid, the code checks whether the master's
                    // selected date is still shown as a visible in-month label in the remaining
                    // chain. If it is not, reassigning SelectedDayDate to itself reruns that
                    // setter, which may move this grid's date onto the selection and refresh.
                    if (value == null)
                    {
                        var countActiveLabels = getAllLabels().Where(
                                item => item.Visibility == Visibility.Visible && 
                                        item.IsActualMonth && 
                                        item.Date == getMaster().SelectedDayDate).Count();
                        if (countActiveLabels == 0)
                        {
                            getMaster().SelectedDayDate = getMaster().SelectedDayDate;
                        }
                        refresh();
                    }
                    else
                    {
                        // A new follower needs its month derived from this grid, which refresh
                        // provides through its cascade to nextCalendar.
                        refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Only stores the link; refresh reads it to derive this grid's month, and getMaster walks
        /// it backwards.
        /// </summary>
        public CxDatePicker PreviousCalendar
        {
            get { return previousCalendar; }
            set
            {
                if (previousCalendar != value)
                {
                    previousCalendar = value;
                }
            }
        }

        /// <summary>
        /// Always stored on the master, so every grid in the chain reads and writes one shared
        /// selection.
        /// </summary>
        public DateTime SelectedDayDate
        {
            get { return getMaster().selectedDayDate; }
            set
            {
                var masterCal = getMaster();

                // Collects every label of the chain, including week-number and hidden ones, to
                // find where the new date is shown.
                var allLabelsList = new List<LabelOfDay>();
                var calendar = masterCal;
                while (calendar != null)
                {
                    allLabelsList.AddRange(calendar.daysList);
                    calendar = calendar.NextCalendar;
                }

                // The old selection is kept so the code can decide afterwards whether ChangeMonth
                // must fire.
                var swichMonth = masterCal.selectedDayDate;

                masterCal.selectedDayDate = value;
                // If the selection landed on a visible leading or trailing day of another month,
                // this grid's date moves to it and the grid turns to that month.
                var availableLabel =
                    allLabelsList.Where(
                        item =>
                            item.Date == masterCal.SelectedDayDate && !item.IsActualMonth && !item.IsWeekNumber &&
                            item.Visibility == Visibility.Visible);
                if (availableLabel.Count() != 0)
                {
                    availableLabel.First();
                    date = masterCal.SelectedDayDate;
                    refresh();
                }
                // If the selection is not shown in any grid at all, for example after the wheel
                // moves a week past the last row, this grid jumps to the selection's month.
                if (allLabelsList.Where(item => item.Date == masterCal.SelectedDayDate).Count() <= 0)
                {
                    date = masterCal.selectedDayDate;
                    refresh();
                }

                // Re-marks the selected and active labels for the new date even when no refresh
                // happened.
                setActiveLabels();
                // Compares only the month number, so a change of exactly twelve months raises
                // nothing.
                if (swichMonth.Month != masterCal.selectedDayDate.Month)
                {
                    if (masterCal.ChangeMonth != null)
                    {
                        masterCal.ChangeMonth(this, value);
                    }
                }
            }
        }

        public Visibility TodayButtonVisibility
        {
            get { return (Visibility)GetValue(TodayButtonVisibilityProperty); }
            set { SetValue(TodayButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Setting it reruns setActiveLabels; setActiveLabels itself may set the master's ViewMode
        /// to 5 or 7, which re-enters this setter.
        /// </summary>
        public int ViewMode
        {
            get { return viewMode; }
            set
            {
                viewMode = value;
                setActiveLabels();
            }
        }

        /// <summary>
        /// Setting it reruns setActiveLabels, so the 14-day window moves at once.
        /// </summary>
        public DateTime FirstDayForViewMode
        {
            get { return firstDayForViewMode; }
            set
            {
                firstDayForViewMode = value;
                setActiveLabels();
            }
        }

        /// <summary>
        /// Non-primary grids lose the navigation arrows and the today button; setting true does not
        /// show them again.
        /// </summary>
        private bool IsPrimary
        {
            get { return isPrimary; }
            set
            {
                isPrimary = value;
                if (value == false)
                {
                    arrowMonthBack.Visibility = Visibility.Hidden;
                    arrowMonthForward.Visibility = Visibility.Hidden;
                    todayButton.Visibility = Visibility.Hidden;
                }
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Uppercases the first character with the current culture and keeps the rest, so "march"
        /// becomes "March". Throws ArgumentException on null or empty input.
        /// </summary>
        public static string firstCharToUpper(string input)
        {
            if (String.IsNullOrEmpty(input))
                throw new ArgumentException("ARGH!");
            return input.First().ToString().ToUpper() + String.Join("", input.Skip(1));
        }

        /// <summary>
        /// Lets outside code raise the master's SelectDate with this grid as sender, as a click
        /// would, without changing the selection.
        /// </summary>
        public void FireSelectDate(DateTime date)
        {
            lableClickCore(date);
        }

        /// <summary>
        /// Returns only the visible, in-month day labels of the whole chain in chain order. First
        /// is therefore the first day of the first shown month, and Last the last day of the last
        /// shown month.
        /// </summary>
        public List<LabelOfDay> getAllLabels()
        {
            var labels = new List<LabelOfDay>();
            var calendar = getMaster();
            while (calendar != null)
            {
                labels.AddRange(calendar.DaysList.Where(i => !i.IsWeekNumber && i.IsActualMonth && i.Visibility == Visibility.Visible));
                calendar = calendar.NextCalendar;
            }
            return labels;
        }

        /// <summary>
        /// Does nothing unless IsPickerMode is set. Otherwise it replaces all resources with the
        /// picker dictionary, fixes the size at 230 by 230 and reloads the XAML. It then rebuilds
        /// daysList through init from the reloaded rows before refreshing.
        /// </summary>
        public void morfToPicker()
        {
            if (!IsPickerMode)
                return;

            var uri = new Uri("CxControls;component/CxBasic/CxDatePicker/ResourceDictionaries/CxDatePickerPickerDictionary0.xaml", UriKind.RelativeOrAbsolute);
            var resDict = new ResourceDictionary
            {
                Source = uri
            };
            Resources.Clear();
            Resources = resDict;
            Height = 230;
            Width = 230;
            InitializeComponent();
            init();
            refresh();
        }

        /// <summary>
        /// Rebuilds the grid for the month of date. Cells before the first day show the previous
        /// month, then come the month's own days, then the next month; the first cell of each row
        /// holds the row's week number and Monday's date. It then refreshes the next grid and
        /// re-marks active labels, so calling it on the master updates the whole chain.
        /// </summary>
        public void refresh()
        {
            // A follower always shows the month after its predecessor, whatever date was set on
            // it.
            if (previousCalendar != null)
            {
                date = previousCalendar.Date.AddMonths(1);
            }

            monthLabel.Content = getMonthLabel(date);

            var currentMonth = date.Month;
            var currentYear = date.Year;

            var firstDayInMonth = new DateTime(date.Year, date.Month, 1);
            // Converts DayOfWeek to Monday = 1 through Sunday = 7.
            var weekDayOfFirstDay = (int)firstDayInMonth.DayOfWeek;
            if (weekDayOfFirstDay == 0)
            {
                weekDayOfFirstDay = 7;
            }

            var numberOfDayInMounth = DateTime.DaysInMonth(currentYear, currentMonth);
            var daysInPreviousMonth = DateTime.DaysInMonth(firstDayInMonth.AddDays(-1).Year, firstDayInMonth.AddDays(-1).Month);

            // numberOfDayInMounthCount is the 1-based label index, and columnCount counts the
            // week-number cells already passed, so index minus columnCount gives the position
            // among day cells. weekDay is the number of leading previous-month days.
            var numberOfDayInMounthCount = 0;
            var columnCount = 0;
            var weekDay = weekDayOfFirstDay - 1;
            foreach (var day in daysList)
            {
                numberOfDayInMounthCount += 1;
                day.IsDayNote = false;
                // Leading previous-month cells are the first weekDayOfFirstDay - 1 day positions,
                // or the whole first row when the month starts on a Monday. For a month starting
                // on Wednesday (3), weekDay is 2: the week cell and Monday get the previous
                // month's last day minus one, Tuesday gets its last day, and Wednesday at index 4
                // becomes day 4 - 2 - 1 = 1.
                if (weekDayOfFirstDay == 1 && ((numberOfDayInMounthCount - columnCount) <= 7) || weekDayOfFirstDay - 1 >= (numberOfDayInMounthCount - columnCount))
                {
                    // Visibility of days from previous month  
                    if (previousCalendar != null)
                    {
                        // In a chain only the first grid shows the previous month's days; when
                        // there is no previous grid, the visibility is left as it was.
                        day.Visibility = Visibility.Hidden;
                    }

                    // A Monday start gives weekDay 0, which becomes 7, so the whole first row
                    // shows the previous week. The same 7 is then the offset in the in-month and
                    // next-month branches.
                    if (weekDay == 0)
                    {
                        weekDay = 7;
                    }
                    // Position p among day cells maps to the previous month's last day minus
                    // weekDay plus p; with a Monday start, p = 1 gives the last day minus 6.
                    var numberOfDay = daysInPreviousMonth - weekDay + (numberOfDayInMounthCount - columnCount);
                    var date = new DateTime(firstDayInMonth.AddDays(-1).Year, firstDayInMonth.AddDays(-1).Month, numberOfDay);

                    // Any non-empty text returned by DateTimeEx.NationalDay marks the cell as a
                    // national holiday.
                    if (DateTimeEx.NationalDay(date) != "")
                    {
                        day.IsNationalHoliday = true;
                    }
                    else
                    {
                        day.IsNationalHoliday = false;
                    }

                    // Indexes 1, 9, 17 and so on are the week-number cells. They show the week
                    // number of the date they carry and advance columnCount, so the day positions
                    // that follow skip them.
                    if (numberOfDayInMounthCount % 8 == 1)
                    {
                        day.contentInt = ((CxDatePickerModel)DataContext).getNumberOfWeek(date);
                        day.Content = day.contentInt;
                        // WorkLoad is reset to -1 only when the cell is about to carry a different
                        // date, so values set for an unchanged date survive a refresh.
                        if (day.Date != date)
                        {
                            day.WorkLoad = -1;
                        }
                        day.Date = date;
                        columnCount++;
                    }
                    else
                    {
                        day.IsActualDate = false;
                        day.IsActualMonth = false;
                        if (day.Date != date)
                        {
                            day.WorkLoad = -1;
                        }
                        day.Date = date;
                        day.contentInt = date.Day;
                        day.Content = day.contentInt;
                    }
                }
                else if (numberOfDayInMounthCount - weekDay - columnCount <= numberOfDayInMounth)
                {
                    //Visibility of days in actually mounth 
                    day.Visibility = Visibility.Visible;
                    // For in-month cells, the day number is the index minus the leading days minus
                    // the week cells passed. For example, index 10 with weekDay 2 and two week
                    // cells gives day 6.
                    var date = new DateTime(this.date.Year, this.date.Month, numberOfDayInMounthCount - weekDay - columnCount);

                    if (DateTimeEx.NationalDay(date) != "")
                    {
                        day.IsNationalHoliday = true;
                    }
                    else
                    {
                        day.IsNationalHoliday = false;
                    }

                    if (numberOfDayInMounthCount % 8 == 1)
                    {
                        day.contentInt = ((CxDatePickerModel)DataContext).getNumberOfWeek(date);
                        day.Content = day.contentInt;
                        if (day.Date != date)
                        {
                            day.WorkLoad = -1;
                        }
                        day.Date = date;
                        columnCount++;
                    }
                    else
                    {
                        if (day.Date != date)
                        {
                            day.WorkLoad = -1;
                        }
                        day.Date = date;

                        day.contentInt = date.Day;
                        day.Content = day.contentInt;
                        day.IsActualMonth = true;
                        // Today's cell is flagged; on the master, outside picker mode and with
                        // nothing selected yet, today also becomes the selected day.
                        if (day.Date == DateTime.Now.Date)
                        {
                            day.IsActualDate = true;
                            if (isPickerMode == false && (selectedDayDate == new DateTime(1, 1, 1)) && getMaster() == this)
                            {
                                SelectedDayDate = new DateTime(DateTime.Now.Date.Year, DateTime.Now.Date.Month, DateTime.Now.Date.Day);
                                getMaster().selectedLabel = day;
                            }
                        }
                        else
                        {
                            day.IsActualDate = false;
                        }
                    }
                }
                else
                {
                    // Trailing next-month cells are shown only on the last grid of the chain, so
                    // the months in a strip do not repeat each other's days.
                    if (nextCalendar == null)
                    {
                        day.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        day.Visibility = Visibility.Hidden;
                    }

                    // The day number restarts from 1 after the month's last day; in a 30-day
                    // month, the cell whose in-month count would be 31 becomes day 1 of the next
                    // month.
                    var date = new DateTime(firstDayInMonth.AddDays(numberOfDayInMounth).Year, firstDayInMonth.AddDays(numberOfDayInMounth).Month, numberOfDayInMounthCount - weekDay - columnCount - numberOfDayInMounth);

                    if (DateTimeEx.NationalDay(date) != "")
                    {
                        day.IsNationalHoliday = true;
                    }
                    else
                    {
                        day.IsNationalHoliday = false;
                    }

                    if (numberOfDayInMounthCount % 8 == 1)
                    {
                        day.contentInt = ((CxDatePickerModel)DataContext).getNumberOfWeek(date);
                        day.Content = day.contentInt;
                        if (day.Date != date)
                        {
                            day.WorkLoad = -1;
                        }
                        day.Date = date;
                        columnCount++;
                    }
                    else
                    {
                        if (day.Date != date)
                        {
                            day.WorkLoad = -1;
                        }
                        day.Date = date;
                        day.contentInt = date.Day;
                        day.Content = day.contentInt;
                        day.IsActualDate = false;
                        day.IsActualMonth = false;
                    }
                }
            }
            // Refreshement of next calendar
            if (nextCalendar != null)
            {
                // Followers must be refreshed after this grid because each derives its month from
                // this one.
                nextCalendar.refresh();
            }

            // The selection and the active range depend on every grid's labels, so they are
            // re-marked after the cascade.
            setActiveLabels();
        }

        /// <summary>
        /// First clears IsActive and IsSelected on every label of the chain. Then, according to the
        /// master's ViewMode, it marks the range around the master's selected date and the selected
        /// cell. A final pass copies each row's state onto its week-number label.
        /// </summary>
        public void setActiveLabels()
        {
            var date = getMaster().SelectedDayDate;
            var selectedWeekNumber = DateTimeEx.WeekNumber(date);

            var calendar = getMaster();
            while (calendar != null)
            {
                //Set all labels of the calendar are inactive
                foreach (var label in calendar.daysList)
                {
                    label.IsActive = false;
                    label.IsSelected = false;
                }

                //Set some labels active              
                foreach (var lab in calendar.daysList)
                {
                    // Uses the same Monday = 1 through Sunday = 7 numbering as refresh.
                    var dayOfWeek = (int)lab.Date.DayOfWeek;
                    if (dayOfWeek == 0)
                    {
                        dayOfWeek = 7; //sunday
                    }
                    var currentWeekNumber = DateTimeEx.WeekNumber(lab.Date);

                    // In month view, every cell of the selected month is active, wherever it
                    // appears in the chain.
                    if (getMaster().ViewMode == 31)
                    {
                        if (lab.Date.Month == getMaster().SelectedDayDate.Month)
                        {
                            lab.IsActive = true;
                            if (lab.Date == date)
                            {
                                lab.IsActive = true;
                                lab.IsSelected = true;
                            }
                            else
                            {
                                lab.IsSelected = false;
                            }

                            // When the month has fewer than 31 days, the missing number of
                            // following-month cells is activated too. They are taken from this
                            // grid's next grid if it has one, otherwise from this grid; a 28-day
                            // month lights three extra cells.
                            if (lab.Date.Day == DateTime.DaysInMonth(lab.Date.Year, lab.Date.Month))
                            {
                                if (DateTime.DaysInMonth(lab.Date.Year, lab.Date.Month) < 31 && !lab.IsWeekNumber)
                                {
                                    // Activation of next days in  next month
                                    var countOfdaysInOrderToActivate = 31 - DateTime.DaysInMonth(lab.Date.Year, lab.Date.Month);
                                    var calen = this;
                                    if (nextCalendar != null)
                                    {
                                        calen = nextCalendar;
                                    }
                                    while (countOfdaysInOrderToActivate > 0)
                                    {
                                        countOfdaysInOrderToActivate -= 1;
                                        var nextLabelToActivate =
                                            calen.daysList.Where(
                                                item =>
                                                    item.Date.Month == (lab.Date.Month + 1) && !item.IsActive &&
                                                    !item.IsWeekNumber);
                                        // Only the first matching inactive cell is activated per
                                        // round, and the loop runs once per missing day.
                                        foreach (var l in nextLabelToActivate)
                                        {
                                            l.IsActive = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (getMaster().ViewMode != 31)
                    {
                        // In the two-week view, cells from FirstDayForViewMode up to, but not
                        // including, 14 days later are active.
                        if (getMaster().ViewMode == 14)
                        {
                            var startDateOfWindow = getMaster().firstDayForViewMode;

                            if (lab.Date >= startDateOfWindow && lab.Date < startDateOfWindow.AddDays(14))
                            {
                                lab.IsActive = true;
                                if (lab.Date == date)
                                {
                                    lab.IsSelected = true;
                                }
                                else
                                {
                                    lab.IsSelected = false;
                                }
                            }
                        }
                        else
                        {
                            // In the week views, only cells whose week number matches that of the
                            // selected date are considered.
                            if (currentWeekNumber == selectedWeekNumber)
                            {
                                //Switch from Work Week to Week view and from Week to Work Week view
                                if (lab.IsWeekNumber == false && dayOfWeek > getMaster().ViewMode)
                                {
                                    if (lab.Date == date)
                                    {
                                        if (dayOfWeek > 5)
                                        {
                                            getMaster().ViewMode = 7;
                                        }
                                        else
                                        {
                                            getMaster().ViewMode = 5;
                                        }
                                    }

                                }
                                // Cells up to ViewMode within the week are active: Monday to
                                // Friday for 5, and the whole week for 7.
                                if (dayOfWeek <= getMaster().ViewMode)
                                {
                                    lab.IsActive = true;
                                    if (lab.Date == date)
                                    {
                                        lab.IsSelected = true;
                                    }
                                    else
                                    {
                                        lab.IsSelected = false;
                                    }
                                }
                            }
                            else
                            {
                                lab.IsSelected = false;
                                lab.IsActive = false;
                            }
                        }
                    }
                }
                calendar = calendar.NextCalendar;
            }

            // Second pass over the whole chain in order, taken as consecutive rows of eight
            // labels.
            var list = new List<LabelOfDay>();
            calendar = getMaster();
            while (calendar != null)
            {
                list.AddRange(calendar.DaysList);
                calendar = calendar.NextCalendar;
            }

            LabelOfDay weekLabel = null;
            var i = 1;
            var weekLabelIsActive = false;

            // weekLabel tracks the current row's week cell; it becomes visible if any day cell of
            // its row is visible, and active if any visible day cell is active.
            foreach (var day in list)
            {
                if (day.IsWeekNumber)
                {
                    weekLabel = day;
                }
                if (weekLabel != null && day.IsWeekNumber == false)
                {
                    if (day.Visibility == Visibility.Visible)
                    {
                        weekLabel.Visibility = Visibility.Visible;
                    }
                    if (day.IsActive && weekLabelIsActive == false && day.Visibility == Visibility.Visible)
                    {
                        weekLabelIsActive = true;
                    }
                }

                // i % 8 == 0 marks the last day cell of a row (Sunday). The row's result is stored
                // on its week cell, which is also marked selected, and the flag is reset for the
                // next row.
                if (i % 8 == 0 && !day.IsWeekNumber)
                {
                    weekLabel.IsActive = weekLabelIsActive;
                    weekLabel.IsSelected = weekLabelIsActive;
                    weekLabelIsActive = false;
                }
                i++;
            }
        }

        /// <summary>
        /// Loads dictionary 0 for DarkDefault and for any other theme, and dictionary 1 for Light.
        /// The control's whole resource set is replaced, not merged.
        /// </summary>
        public void SwitchTheme(CxControls.Themes.ThemeNames.ThemeNameEnum theme)
        {
            Uri uri = null;
            switch (theme)
            {
                case CxControls.Themes.ThemeNames.ThemeNameEnum.DarkDefault:
                    uri = new Uri(
                        "CxControls;component/CxBasic/CxDatePicker/ResourceDictionaries/CxDatePickerDictionary0.xaml",
                        UriKind.RelativeOrAbsolute);
                    break;
                case CxControls.Themes.ThemeNames.ThemeNameEnum.Light:
                    uri = new Uri(
                        "CxControls;component/CxBasic/CxDatePicker/ResourceDictionaries/CxDatePickerDictionary1.xaml",
                        UriKind.RelativeOrAbsolute);
                    break;
                default:
                    uri = new Uri(
                       "CxControls;component/CxBasic/CxDatePicker/ResourceDictionaries/CxDatePickerDictionary0.xaml",
                       UriKind.RelativeOrAbsolute);
                    break;
            }

            var resDict = new ResourceDictionary
            {
                Source = uri
            };
            Resources.Clear();
            Resources = resDict;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Moves this grid one month back. If the selection now lies after the last in-month day
        /// shown by the chain, it is pulled back one month, and a weekday selection is kept on a
        /// weekday: both a Saturday result and a Sunday result become the Friday before. Otherwise
        /// only the master's ChangeMonth fires.
        /// </summary>
        private void arrowLeft_Click(object sender, RoutedEventArgs e)
        {
            date = date.AddMonths(-1);
            refresh();
            if (SelectedDayDate > getAllLabels().Last().Date)
            {
                var newSelectedaDyDate = SelectedDayDate.AddMonths(-1);

                if (SelectedDayDate.DayOfWeek != DayOfWeek.Saturday && SelectedDayDate.DayOfWeek != DayOfWeek.Sunday)
                {
                    if (newSelectedaDyDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        newSelectedaDyDate = newSelectedaDyDate.AddDays(-1);
                    }

                    if (newSelectedaDyDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        newSelectedaDyDate = newSelectedaDyDate.AddDays(-2);
                    }

                    // If the shifted date falls outside the month of date, it steps to the nearest
                    // weekday toward date: forward when it is earlier than date, backward when it
                    // is later.
                    if (newSelectedaDyDate.Month != date.Month)
                    {
                        if (newSelectedaDyDate < date)
                        {
                            newSelectedaDyDate = newSelectedaDyDate.AddDays(1);
                            while (newSelectedaDyDate.DayOfWeek == DayOfWeek.Saturday ||
                                   newSelectedaDyDate.DayOfWeek == DayOfWeek.Sunday)
                            {
                                newSelectedaDyDate = newSelectedaDyDate.AddDays(1);
                            }
                        }
                        else
                        {
                            newSelectedaDyDate = newSelectedaDyDate.AddDays(-1);
                            while (newSelectedaDyDate.DayOfWeek == DayOfWeek.Saturday ||
                                   newSelectedaDyDate.DayOfWeek == DayOfWeek.Sunday)
                            {
                                newSelectedaDyDate = newSelectedaDyDate.AddDays(-1);
                            }
                        }
                    }
                }

                // The setter may itself raise ChangeMonth; outside picker mode, SelectDate
                // follows.
                SelectedDayDate = newSelectedaDyDate;

                if (IsPickerMode == false)
                {
                    labelClick(getMaster().SelectedDayDate);
                }
            }
            else
            {
                if (getMaster().ChangeMonth != null)
                {
                    getMaster().ChangeMonth(this, date);
                }
            }
        }

        /// <summary>
        /// Mirror of arrowLeft: moves one month forward, and pulls the selection forward one month
        /// only if it now lies before the first in-month day shown. Weekend results move back to
        /// Friday and, if that leaves the month of date, on to the next Monday.
        /// </summary>
        private void arrowRight_Click(object sender, RoutedEventArgs e)
        {
            date = date.AddMonths(1);
            refresh();
            if (SelectedDayDate < getAllLabels().First().Date)
            {
                var newSelectedaDyDate = SelectedDayDate.AddMonths(1);

                if (SelectedDayDate.DayOfWeek != DayOfWeek.Saturday && SelectedDayDate.DayOfWeek != DayOfWeek.Sunday)
                {
                    if (newSelectedaDyDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        newSelectedaDyDate = newSelectedaDyDate.AddDays(-1);
                    }
                    if (newSelectedaDyDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        newSelectedaDyDate = newSelectedaDyDate.AddDays(-2);
                    }
                    if (newSelectedaDyDate.Month != date.Month)
                    {
                        while (newSelectedaDyDate.DayOfWeek != DayOfWeek.Monday)
                        {
                            newSelectedaDyDate = newSelectedaDyDate.AddDays(1);
                        }
                    }
                }
                SelectedDayDate = newSelectedaDyDate;

                if (IsPickerMode == false)
                {
                    labelClick(getMaster().SelectedDayDate);
                }
            }
            else
            {
                if (getMaster().ChangeMonth != null)
                {
                    getMaster().ChangeMonth(this, date);
                }
            }
        }

        /// <summary>
        /// Hides the distance-from-today label once the two-second interval has passed, and stops
        /// the timer so it fires only once.
        /// </summary>
        private void calendarMatrixLabel_Tick(object sender, EventArgs e)
        {
            getMaster().distanceFromActualDay.Visibility = Visibility.Collapsed;
            getMaster().calendarMatrixLabelTimer.Stop();
        }

        /// <summary>
        /// Scrolling with a negative delta moves the selection a week forward, and a positive delta
        /// moves it a week back. The setter turns grids when needed, then SelectDate fires; marking
        /// the event handled keeps parents from acting on the same wheel event.
        /// </summary>
        private void CxDatePicker_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta < 0)
            {
                getMaster().SelectedDayDate = getMaster().SelectedDayDate.AddDays(7);
            }
            else
            {
                getMaster().SelectedDayDate = getMaster().SelectedDayDate.AddDays(-7);
            }
            labelClick(getMaster().SelectedDayDate);
            e.Handled = true;
        }

        /// <summary>
        /// Walks PreviousCalendar until it reaches a grid with IsPrimary set, and caches that grid;
        /// the first grid of a chain must be primary.
        /// </summary>
        private CxDatePicker getMaster()
        {
            if (masterReference != null)
            {
                return masterReference;
            }
            var calendar = this;

            while (!calendar.IsPrimary)
            {
                calendar = calendar.PreviousCalendar;
            }

            masterReference = calendar;
            return masterReference;
        }

        /// <summary>
        /// Builds the month name in the current culture's MMMM format with its first letter
        /// uppercased, followed by two spaces and the year.
        /// </summary>
        private string getMonthLabel(DateTime date)
        {
            return firstCharToUpper(date.ToString("MMMM")) + "  " + date.Year.ToString();
        }

        /// <summary>
        /// Rebuilds daysList from row0 to row5 in order, so the list is row-major. Each label gets
        /// Column i % 8 and Row i / 8 (index 13 gives row 1, column 5), a click handler and a
        /// listener on IsSelected.
        /// </summary>
        private void init()
        {
            daysList.Clear();
            foreach (LabelOfDay label in row0.Children)
            {
                daysList.Add(label);
            }
            foreach (LabelOfDay label in row1.Children)
            {
                daysList.Add(label);
            }
            foreach (LabelOfDay label in row2.Children)
            {
                daysList.Add(label);
            }
            foreach (LabelOfDay label in row3.Children)
            {
                daysList.Add(label);
            }
            foreach (LabelOfDay label in row4.Children)
            {
                daysList.Add(label);
            }
            foreach (LabelOfDay label in row5.Children)
            {
                daysList.Add(label);
            }

            var i = 0;
            foreach (var day in daysList)
            {
                day.Column = i % 8;
                day.Row = i / 8;
                day.MouseLeftButtonUp += lab_MouseLeftButtonUp;
                var prop = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(LabelOfDay.IsSelectedProperty, typeof(LabelOfDay));
                prop.AddValueChanged(day, labelIsSelectedChanged);
                i++;
            }
        }

        /// <summary>
        /// Thin wrapper that raises the master's SelectDate.
        /// </summary>
        private void labelClick(DateTime date)
        {
            lableClickCore(date);
        }

        /// <summary>
        /// Runs when any day cell becomes selected, including through setActiveLabels, and stores
        /// its date in this grid's selectedDayDate field. For a day other than today, the master
        /// shows the signed distance in days (for example -3 for three days ago) for two seconds,
        /// after stopping any running timer.
        /// </summary>
        private void labelIsSelectedChanged(object sender, EventArgs e)
        {
            var label = (LabelOfDay)sender;
            if (label.IsWeekNumber == true)
            {
                return;
            }
            if (label.IsSelected == true)
            {
                selectedDayDate = label.Date;

                if (label.Date.Date != DateTime.Now.Date)
                {
                    var days = label.Date.Date - DateTime.Now.Date;
                    getMaster().distanceFromActualDay.Content = days.Days;
                    getMaster().distanceFromActualDay.Visibility = Visibility.Visible;

                    if (getMaster().calendarMatrixLabelTimer != null)
                    {
                        getMaster().calendarMatrixLabelTimer.Stop();
                    }

                    getMaster().calendarMatrixLabelTimer = new DispatcherTimer();
                    getMaster().calendarMatrixLabelTimer.Tick += calendarMatrixLabel_Tick;
                    getMaster().calendarMatrixLabelTimer.Interval = new TimeSpan(0, 0, 2);
                    getMaster().calendarMatrixLabelTimer.Start();
                }
                else
                {
                    getMaster().distanceFromActualDay.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// SelectDate is always raised on the master, with the grid that started it as sender.
        /// </summary>
        private void lableClickCore(DateTime date)
        {
            if (getMaster().SelectDate != null)
            {
                getMaster().SelectDate(this, date);
            }
        }

        /// <summary>
        /// Week-number cells ignore clicks, and in picker mode a click raises this grid's own
        /// SelectDate and stops. Otherwise the master remembers the label and the selection moves
        /// to the date. A weekend click in work-week mode widens this grid's viewMode field to 7
        /// without rerunning setActiveLabels.
        /// </summary>
        private void lab_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var label = (LabelOfDay)sender;
            if (label.IsWeekNumber == true)
            {
                return;
            }
            var date = label.Date;

            if (IsPickerMode)
            {
                SelectDate?.Invoke(this, date);
                e.Handled = true;
                return;
            }
            getMaster().selectedLabel = label;
            SelectedDayDate = date;

            //Set full week when Saturday or Sunday were selected
            var weekday = (int)date.DayOfWeek;
            if (weekday == 6 || weekday == 0)
            {
                if (!isPickerMode && viewMode == 5)
                {
                    viewMode = 7;
                }
            }

            // Clicking a leading or trailing day of another month turns the grid to that month;
            // the selection is set again before the refresh.
            var shouldRefresh = date.Month != this.date.Month || date.Year != this.date.Year;

            this.date = date;

            if (shouldRefresh)
            {
                SelectedDayDate = date;
                refresh();
            }

            labelClick(date);
        }

        /// <summary>
        /// Only the primary grid opens the month list. Label i shows the selected month shifted by
        /// i - 2, so the third label is the current month.
        /// </summary>
        private void monthLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsPrimary)
            {
                return;
            }

            var i = 0;
            foreach (Label label in Popup1StackPanel.Children)
            {
                var date = SelectedDayDate.AddMonths(i - 2);
                label.Content = getMonthLabel(date);
                i += 1;
            }

            popup1.IsOpen = true;
        }

        /// <summary>
        /// Keeps the list open while the left button is held; otherwise it releases the capture
        /// taken in popup1_Opened and closes the list.
        /// </summary>
        private void popup1_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }
            Mouse.Capture(null);
            popup1.IsOpen = false;
        }

        /// <summary>
        /// Finds the hovered month label. Index 2 is the current month and changes nothing; any
        /// other index shifts the selection by i - 2 months and, outside picker mode, raises the
        /// master's SelectDate. With no hovered label, nothing changes, but the popup still closes.
        /// </summary>
        private void popup1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Label selectedLabel = null;
            var i = 0;
            foreach (Label label in Popup1StackPanel.Children)
            {
                if (label.IsMouseOver)
                {
                    selectedLabel = label;
                    break;
                }
                i++;
            }
            popup1.IsOpen = false;
            Mouse.Capture(null);
            if ((selectedLabel != null) && (i - 2) != 0)
            {
                var month = SelectedDayDate.AddMonths((i - 2));
                SelectedDayDate = month;

                if (getMaster().SelectDate != null && IsPickerMode == false)
                {
                    getMaster().SelectDate(this, month);
                }
            }
        }

        /// <summary>
        /// Captures the mouse for the whole panel subtree so that leave and button-up events still
        /// reach the popup.
        /// </summary>
        private void popup1_Opened(object sender, EventArgs e)
        {
            Mouse.Capture(Popup1StackPanel, CaptureMode.SubTree);
        }

        /// <summary>
        /// Sets both the display date and the selection to today, refreshes the chain and raises
        /// SelectDate with the master's selection.
        /// </summary>
        private void todayButton_Click(object sender, RoutedEventArgs e)
        {
            date = DateTime.Now.Date;
            SelectedDayDate = date;
            refresh();
            labelClick(getMaster().SelectedDayDate);
        }

        #endregion
    }
}
