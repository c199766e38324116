/*
 * Wraps a WHExceptionDef so UI bindings can read and edit it, with fallback values when no model
 * is present; in that case setters write nothing. A listener on the parent's PropertyChanged turns
 * selection changes into IsSelected notifications. The StartDate and EndDate setters keep the
 * start date no later than the end date. Assigning Sources derives Type. Setting IsAllDay calls
 * back into the parent. Clone builds a second presenter on a serialized copy of the model that
 * shares the same parent.
 */
using System;
using System.ComponentModel;
using System.Linq;

using cz.valvivex.com.EBooking;

using EbookingContract;

namespace EBooking
{
    public class WHExceptionPresenter : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only for IsSelected, StartDate, EndDate and Sources; the other setters and the
        /// computed DateFromTo write or change values without notifying, so bindings on them don't
        /// refresh from code-side changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// May be null; every getter then returns its own fallback and every setter skips the
        /// write.
        /// </summary>
        private WHExceptionDef model;
        /// <summary>
        /// Optional; it supplies the current selection for IsSelected and receives the
        /// AllDayEventSet callback.
        /// </summary>
        private IWHExceptionModelParent parent;

        public WHExceptionPresenter(IWHExceptionModelParent parent, WHExceptionDef model)
        {
            this.model = model;
            this.parent = parent;

            if (parent != null)
            {
                // The lambda captures this presenter, so the parent's event keeps it reachable for
                // as long as the parent lives.
                parent.PropertyChanged += (s, e) =>
                {
                    // Other parent property changes are ignored.
                    if (e.PropertyName == nameof(IWHExceptionModelParent.SelectedItem))
                    {
                        OnPropertyChanged(nameof(IsSelected));
                    }
                };
            }
        }

        [Bindable(true)]
        public AppointmentFace Color
        {
            get
            {
                AppointmentFace color = AppointmentFace.Face1;

                if (model != null)
                {
                    color = model.Color;
                }
                return color;
            }
            set
            {
                if (model != null)
                {
                    model.Color = value;
                }
            }
        }

        [Bindable(true)]
        public string DateFromTo
        {
            get
            {
                String result;

                // All-day items show dates only. Otherwise times are added: start 5th 08:00, end
                // 7th 16:30 gives "<5th>, 08:00 - <7th>, 16:30". Dates use the culture's short
                // date pattern. The escaped colon is a literal, and hh is the hour part only, so
                // whole days in a TimeSpan are dropped.
                result = string.Format("{0} - {1}", StartDate.ToString("d"), EndDate.ToString("d"));
                if (!IsAllDay)
                {
                    result = string.Format("{0}, {1} - {2}, {3}", StartDate.ToString("d"), StartTime.ToString(@"hh\:mm"),
                        EndDate.ToString("d"), EndTime.ToString(@"hh\:mm"));
                }

                return result;
            }
        }

        [Bindable(true)]
        public DateTime EndDate
        {
            get
            {
                // The fallback is one day after now, so the fallback start (now) stays before it.
                DateTime result = DateTime.Now.AddDays(1);

                if (model != null)
                {
                    result = model.EndDate;
                }
                return result;
            }
            set
            {
                if (model != null)
                {
                    model.EndDate = value;

                    // If the end moves before the start, the start is pulled to it. For example,
                    // start on the 10th and end set to the 8th makes the start the 8th. The nested
                    // StartDate setter then sees equal dates and does not call back.
                    if (model.StartDate > model.EndDate)
                    {
                        StartDate = model.EndDate;
                        // The StartDate setter never raises its own notification, so it is raised
                        // here.
                        OnPropertyChanged(nameof(StartDate));
                    }
                }
            }
        }

        [Bindable(true)]
        public TimeSpan EndTime
        {
            get
            {
                TimeSpan result = TimeSpan.FromTicks(0);

                if (model != null)
                {
                    result = model.EndTime;
                }
                return result;
            }
            set
            {
                if (model != null)
                {
                    model.EndTime = value;
                }
            }
        }

        public Guid Id
        {
            get
            {
                // With no model, Id is empty, so IsSelected matches a selected item whose Id is
                // also empty.
                Guid id = Guid.Empty;

                if (model != null)
                {
                    id = model.Id;
                }
                return id;
            }
            set
            {
                if (model != null)
                {
                    model.Id = value;
                }
            }
        }

        [Bindable(true)]
        public bool IsAllDay
        {
            get
            {
                bool isAllDay = false;

                if (model != null)
                {
                    isAllDay = model.IsAllDay;
                }
                return isAllDay;
            }
            set
            {
                if (model != null)
                {
                    model.IsAllDay = value;
                }

                // The parent is told even when the model is null or the value is unchanged.
                if (parent != null)
                {
                    parent.AllDayEventSet();
                }
            }
        }

        [Bindable(true)]
        public bool IsSelected
        {
            get
            {
                bool result = false;

                // Selection is matched by Id, not by reference, so any presenter whose model has
                // the selected Id reports true.
                if (parent != null && parent.SelectedItem != null && parent.SelectedItem.Id == Id)
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Edits made directly on the returned model bypass the date-order rule, the Type
        /// derivation and all notifications.
        /// </summary>
        public WHExceptionDef Model { get => model; }

        [Bindable(true)]
        public string Note
        {
            get
            {
                string note = string.Empty;

                if (model != null)
                {
                    note = model.Note;
                }
                return note;
            }
            set
            {
                if (model != null)
                {
                    model.Note = value;
                }
            }
        }

        [Bindable(true)]
        public PlanningSource[] Sources
        {
            get
            {
                PlanningSource[] result = new PlanningSource[0];

                if (model != null)
                {
                    result = model.Sources;
                }
                return result;
            }
            set
            {
                if (model != null)
                {
                    if (value != null)
                    {
                        // Any source with the id ALL_ORG_WHEXC_ID makes the type ALL_INSTITUTION.
                        // A null array leaves Type untouched but is still stored.
                        if (value.Where(s => s.Id == PlanningSource.ALL_ORG_WHEXC_ID).FirstOrDefault() != null)
                        {
                            Type = WHExceptionType.ALL_INSTITUTION;
                        }
                        else
                        {
                            Type = WHExceptionType.ONE_SOURCE;
                        }
                    }

                    model.Sources = value;
                }

                // Raised even when there is no model to store the value in.
                OnPropertyChanged(nameof(Sources));
            }
        }

        [Bindable(true)]
        public DateTime StartDate
        {
            get
            {
                DateTime result = DateTime.Now;

                if (model != null)
                {
                    result = model.StartDate;
                }
                return result;
            }
            set
            {
                if (model != null)
                {
                    model.StartDate = value;

                    // Mirrors the EndDate rule: a start later than the end drags the end forward
                    // to the start.
                    if (model.StartDate > model.EndDate)
                    {
                        EndDate = model.StartDate;
                        OnPropertyChanged(nameof(EndDate));
                    }
                }
            }
        }

        [Bindable(true)]
        public TimeSpan StartTime
        {
            get
            {
                TimeSpan result = TimeSpan.FromTicks(0);

                if (model != null)
                {
                    result = model.StartTime;
                }
                return result;
            }
            set
            {
                if (model != null)
                {
                    model.StartTime = value;
                }
            }
        }

        public WHExceptionType Type
        {
            get
            {
                // The fallback matches the type used when Sources contains the all-organisation
                // id.
                WHExceptionType result = WHExceptionType.ALL_INSTITUTION;

                if (model != null)
                {
                    result = model.Type;
                }
                return result;
            }
            set
            {
                if (model != null)
                {
                    model.Type = value;
                }
            }
        }

        internal WHExceptionPresenter Clone()
        {
            // The new presenter gets a model copied by CloneUsingDataContractSerializer and
            // subscribes to the same parent in its constructor.
            return new WHExceptionPresenter(this.parent, this.Model.CloneUsingDataContractSerializer());
        }

        protected void OnPropertyChanged(string name)
        {
            // Reads the delegate once, so a subscriber removed between the null check and the call
            // cannot make the invocation null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
