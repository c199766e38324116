/*
 * Wraps the calMatrix element as an IMatrixControl, passing calls straight through and turning its
 * PropertyChanged notifications into Rx streams. A SelectedDates change pushes an empty object on
 * VisibleDatesObservable, and subscribers then read VisibleDates for the new dates. A
 * CalMatrixCount change pushes the new count. Once the DataContext holds a CalMatrixModel, the
 * control hands it this control and the dispatcher through Init.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for CalMatrix.xaml
    /// </summary>
    public partial class CalMatrix : UserControl, IMatrixControl
    {
        /// <summary>
        /// Plain subjects replay nothing, so a subscriber sees only the changes raised after it
        /// subscribes and not the current count. The subjects are never completed.
        /// </summary>
        private ISubject<int> calMatrixCountSubject = new Subject<int>();
        private ISubject<Object> visibleDatesSubject = new Subject<Object>();

        public CalMatrix()
        {
            InitializeComponent();

            calMatrix.PropertyChanged += (s, e) =>
            {
                switch (e.PropertyName)
                {
                    case "SelectedDates":
                        // The pushed object carries no data and only signals that VisibleDates has
                        // changed.
                        visibleDatesSubject.OnNext(new Object());
                        break;
                    case "CalMatrixCount":
                        calMatrixCountSubject.OnNext(calMatrix.CalMatrixCount);
                        break;
                    default:
                        break;
                }

            };

            this.DataContextChanged += (s, e) =>
            {
                // This is because Model.CalMatrixModel is not ready
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
                    var model = this.DataContext as CalMatrixModel;
                    
                    if (model != null)
                    {
                        // Init runs again on every DataContext change that yields a
                        // CalMatrixModel.
                        model.Init(this.Dispatcher, this);
                    }
                }));
            };
        }

        public void SetCountOfCalendars(int calendarCount)
        {
            calMatrix.SetCountOfCalendars(calendarCount, Int32.MaxValue);
        }

        public IObservable<int> CalMatrixCountObservable
        {
            get
            {
                return calMatrixCountSubject;
            }
        }

        /// <summary>
        /// Read live from calMatrix on each access and never cached.
        /// </summary>
        public IEnumerable<DateTime> VisibleDates
        {
            get
            {
                return calMatrix.VisibleDates;
            }
        }

        public IObservable<Object> VisibleDatesObservable
        {
            get
            {
                return visibleDatesSubject;
            }
        }

        public bool CalMatrixCollapsed
        {
            get
            {
                return calMatrix.CalMatrixCollapsed;
            }
            set
            {
                calMatrix.CalMatrixCollapsed = value;
            }
        }

        public void ArrangeCalenMatrix(DateTime dateTime, List<DateTime> list)
        {
            this.calMatrix.ArrangeCalenMatrix(dateTime, list);
        }

        

        public int GetCountOfVisibleCalendars()
        {
            return this.calMatrix.GetCountOfVisibleCalendars();
        }

        /// <summary>
        /// ResetWorkload, ResetWorkloadDayNote and SetWorkload forward their arguments to calMatrix
        /// unchanged, with no checks.
        /// </summary>
        public void ResetWorkload(List<DateTime> dates)
        {
            calMatrix.ResetWorkload(dates);
        }

        public void ResetWorkloadDayNote(List<DateTime> dates)
        {
            calMatrix.ResetWorkloadDayNote(dates);
        }

        public void SetWorkload(IEnumerable<CalendarCntlTypes.WorkLoadSegment> workLoads)
        {
            calMatrix.SetWorkload(workLoads);
        }
    }
}
