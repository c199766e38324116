/*
 * Presents one calendar row in a ClickDoc working-hours list. The name and the ClickDoc flag are
 * copied from the model once, at construction. Selection is not stored here: IsSelected is
 * computed from the parent's SelectedItem. The constructor subscribes to the parent's
 * PropertyChanged, so a "SelectedItem" change re-raises "IsSelected" for the bindings on every
 * row.
 */
using System.ComponentModel;
using cz.valvivex.com.EBooking;


namespace EBooking.WorkingHours
{
    /// <summary>
    /// Obal pro presenter pro seznam kalendaru v ClickDocu
    /// </summary>
    public class ClickDocCalsWHInfoPresenter : INotifyPropertyChanged
    {
        #region Fields
        ClickDocCalsWHInfoDef model;
        IClickDocWHInfoPresenterParent parent;

        string _calendarName;
        bool _hasClickDocCalendar;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors
        /// <summary>
        /// The model and its Calendar must be non-null because their values are read immediately; a
        /// null parent only skips the subscription.
        /// </summary>
        public ClickDocCalsWHInfoPresenter(ClickDocCalsWHInfoDef model, IClickDocWHInfoPresenterParent parent)
        {
            this.parent = parent;
            if (this.parent != null)
                this.parent.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "SelectedItem")
                        OnPropertyChanged("IsSelected");
                };

            this.model = model;
            _calendarName = model.Calendar.Name;
            _hasClickDocCalendar = model.HasClickDocCalendar;
        }
        #endregion

        #region Properties
        [Bindable(true)]
        public string CalendarName
        {
            get { return _calendarName; }
            set { _calendarName = value; }
        }

        public bool HasClickDocCalendar
        {
            get { return _hasClickDocCalendar; }
        }

        [Bindable(true)]
        public bool IsSelected
        {
            get
            {
                bool res = false;
                // Rows match by CalendarName, so every row sharing the selected row's name reports
                // as selected.
                if (parent.SelectedItem != null && parent.SelectedItem.CalendarName == this.CalendarName)
                    res = true;

                return res;
            }
        }


        #endregion

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
