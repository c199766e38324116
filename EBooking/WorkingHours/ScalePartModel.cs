/*
 * Models one date cell of a timeline scale, showing its date in a format that shrinks with the
 * cell's width and offering to create working-hours rules starting at that date. The parent
 * supplies the visible date range, the edit permission and the actual rule creation. Confirmation
 * and error dialogs go through the QuestionMessageService and ErrorMessageService delegates, which
 * the owner must assign. Without a question service no rule is created, and without an error
 * service errors pass silently.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CxLibrary;
using EBooking.WorkingHours.Exceptions;
using cz.valvivex.com.EBooking;


namespace EBooking.WorkingHours
{
    public class ScalePartModel : INotifyPropertyChanged
    {
        #region Fields
        IScalePartParent parent;
        double _width;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors
        public ScalePartModel(IScalePartParent parent)
        {
            this.parent = parent;
        }
        #endregion

        #region Properties
        [Bindable(true)]
        public DateTime Date { get; set; }

        [Bindable(true)]
        public string DateString
        {
            get
            {
                string str = string.Empty;
                DateTime d = this.Date.Date;

                // Widths under 2 use the culture's month-day pattern; otherwise the width is
                // truncated, so 10.7 becomes 10 and gives day.month/two-digit year. Widths 2 to 7
                // show month/two-digit year, and widths of 14 or more fall to the default full
                // day.month. year form.
                if (this._width < 2)
                    str = d.ToString("M");
                else
                    switch ((int)_width)
                    {
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                            str = d.ToString("d'.'M'/'yy"); break;
                        case 6:
                        case 7:
                            str = d.ToString("M'/'yy"); break;
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            str = d.ToString("M'/'yy"); break;
                        default:
                            str = d.ToString("d'.'M'.' yyyy");
                            break;
                    }

                return str;
            }
            private set { }
        }

        public Action<string> ErrorMessageService { get; set; }

        public bool IsInStartOrEndOfTimeline
        {
            get
            {
                // True when Date lies less than three days from either visible edge, on either
                // side of it, since the differences are absolute.
                if (Math.Abs((Date - parent.FirstVisibleDate).TotalDays) < 3 ||
                    Math.Abs((parent.LastVisibleDate - Date).TotalDays) < 3)
                    return true;
                return false;
            }
        }
        public Func<string, string, bool> QuestionMessageService { private get; set; }

        [Bindable(true)]
        public string TooltipText
        {
            get
            {
                // Shows the day-of-week text from GetDateOfWeekCzech on the first line, then the
                // date with its week number in parentheses.
                return string.Format("{2}\n{1} ({0}.týden)", Date.WeekNumber(), Date.ToString("d'.'M'.'yyyy"), Date.GetDateOfWeekCzech());
            }
        }

        [Bindable(true)]
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
                // DateString depends on the width, so it is announced together with it.
                OnPropertyChanged("DateString");
            }
        }
        #endregion

        #region Methods
        public void CreateNewRule(WHRuleType type)
        {
            if (parent.CalendarWHEditAllowed)
            {
                string question = string.Empty;
                DateTime date = this.Date;

                // Any type outside these three leaves the question empty, yet the question is
                // still asked and the type is passed on.
                switch (type)
                {
                    case WHRuleType.ONE_WEEK:
                        // Weekly exceptions start on Monday: a Thursday steps back three days, and
                        // the question covers Monday through the following Sunday; the adjusted
                        // date is the one passed to the parent.
                        if (date.DayOfWeek != DayOfWeek.Monday)
                            while (date.DayOfWeek != DayOfWeek.Monday)
                                date = date.AddDays(-1);

                        question = string.Format("Skutečně zadat novou týdenní výjimku od {0} do {1}?", 
                            date.ToString("d'.'M'.'yyyy"), 
                            date.AddDays(6).ToString("d'.'M'.'yyyy"));
                        break;
                    case WHRuleType.ONE_DAY:
                        question = string.Format("Skutečně zadat novou jednodenní výjimku na {0}?", date.ToString("d'.'M'.'yyyy"));
                        break;
                    case WHRuleType.NORMAL:
                        question = string.Format("Skutečně zadat nové pravidlo bez časového omezení od {0}?", date.ToString("d'.'M'.'yyyy"));
                        break;
                }

                // A rule is created only when the user confirms; a missing question service means
                // nothing is created.
                if (QuestionMessageService != null && QuestionMessageService(question, string.Empty) == true)
                {
                    try
                    {
                        parent.CreateNewRule(date, type);
                    }
                    catch (SameRuleExistsException)
                    {
                        if (ErrorMessageService != null)
                            ErrorMessageService(string.Format("Pravidlo/výjimka pro datum {0} již existuje.", date.ToString("d'.'M'.'yyyy")));
                    }
                    catch (SameRuleLevelExistsException)
                    {
                        if (ErrorMessageService != null)
                        {
                            // This exception has a message only for day and week exceptions; for a
                            // NORMAL rule nothing is shown.
                            if (type == WHRuleType.ONE_DAY)
                                ErrorMessageService(string.Format("Nelze zakládat denní výjimku v týdnu, ve kterém již existuje týdenní výjimka."));
                            if (type == WHRuleType.ONE_WEEK)
                                ErrorMessageService(string.Format("Nelze zakládat týdenní výjimku na týden, ve kterém již existuje denní výjimka."));
                        }
                    }
                }
            }
            else
            {
                // Without edit permission on the calendar, no question is asked and only the error
                // is reported.
                if (ErrorMessageService != null)
                    ErrorMessageService(string.Format("Nemáte opravnení zakládat a upravovat pracovní dobu tohoto kalendáře."));
            }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
