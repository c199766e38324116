/*
 * Backs the editor for creating or changing one day segment of a working-hours calendar.
 * Initialize seeds times, face, type, calendar and selected activity ids from an existing segment
 * or from defaults, and Show loads the activity list and starts editing the visual appointment.
 * Every later edit rebuilds a draft appointment and pushes it to that visual appointment through
 * refreshVisualAppointment, and moving the calendar cursor relocates the draft while keeping its
 * length. Activities are split between an available list and a selected list, both derived from
 * one array of selected ids. Save hands the finished segment to the parent and closes, and Close
 * detaches from the calendar and cancels editing.
 */
using cz.valvivex.com.EBooking;
using EBooking.EmbededFormsModels;
using System;
using System.Linq;
using System.ComponentModel;
using CalendarCntlTypes;

namespace EBooking.WorkingHours
{
    public class NewDaysegmentModel : INotifyPropertyChanged, IGlobalActivityPresenterEmbededParent
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action Reloaded;

        private IAppEmbededCalendarCntlWrapper calenCntl;
        /// <summary>
        /// Kept as one delegate instance so the same handler can be removed and re-added around
        /// every rearrange and removed in Close; nothing attaches it except
        /// refreshVisualAppointment, so the first refresh is what subscribes it.
        /// </summary>
        private CalendarCntl.CursorChangedHandler calenCursorChangedHandler;
        private CalendarBrushes calendarBrushes;
        private AppointmentUICommand cmd;
        private DaySegmentDefPresenter origDaysegment;
        private INewDaysegmentModelParent parent;
        /// <summary>
        /// Ids of the chosen activities; AvailableActivities, SelectedActivities, the note label
        /// and the saved activity group are all derived from it by matching presenter Id.
        /// </summary>
        private Guid[] selectedActivities;
        private IVisualAppointmentStub vApp;


        /// <summary>
        /// Null until Show calls LoadActivities; MoveAllToRight and Save read it directly, so they
        /// need Show to have run first, while the list properties just return empty arrays.
        /// </summary>
        private GlobalActivityPresenterEmbeded[] _activities;
        private Guid _calendarID;
        private DateTime _date;
        private TimeSpan _endTime;
        private AppoimtmentFaceItem[] _faces;
        private bool _isUserDaysegment;
        private bool _isVisible;
        private AppointmentFace _selectedAppFace;
        private TimeSpan _startTime;
        private TimeSegmentType _type;

        public NewDaysegmentModel(INewDaysegmentModelParent parent)
        {
            this.parent = parent;
            calenCursorChangedHandler = calenCntl_CursorChangedEvent;

            
        }

        /// <summary>
        /// Returns loaded activities whose Id is not selected, or all of them when nothing is
        /// selected; returns an empty array before activities are loaded.
        /// </summary>
        public GlobalActivityPresenterEmbeded[] AvailableActivities
        {
            get
            {
                var result = new GlobalActivityPresenterEmbeded[0];

                if (_activities != null)
                {
                    if (selectedActivities != null && selectedActivities.Count() > 0)
                    {
                        result = _activities.Where(act => !selectedActivities.Contains(act.Id)).ToArray();
                    }
                    else
                    {
                        result = _activities;
                    }
                }

                return result;
            }
        }

        public TimeSpan EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
                // Keeps the range ordered by resetting the start to midnight rather than moving
                // it: with start 14:00, setting end 10:00 gives 00:00–10:00. Only StartTime is
                // announced here; no EndTime change is raised.
                if (_startTime > _endTime)
                {
                    _startTime = new TimeSpan(0,0,0);
                    OnPropertyChanged("StartTime");
                }
                refreshVisualAppointment();
            }
        }
        public AppoimtmentFaceItem[] Faces
        {
            get
            {
                // Built lazily on first read from the application brush table.
                if (_faces == null)
                {
                    LoadFaces(true);
                }

                return _faces;
            }
            set
            {
                _faces = value;
            }
        }

        public bool IsBlocked
        {
            get
            {
                return _type == TimeSegmentType.Blocked;
            }
            set
            {
                // Works like a radio button: assigning true switches the type and redraws,
                // assigning false is ignored, so the type only changes when another flag is set
                // true; none of the flags raise change notifications.
                if (value)
                {
                    _type = TimeSegmentType.Blocked;
                    refreshVisualAppointment();
                }

            }
        }
        public bool IsFree
        {
            get
            {
                return _type == TimeSegmentType.Free;
            }
            set
            {
                if (value)
                {
                    _type = TimeSegmentType.Free;
                    refreshVisualAppointment();
                }


            }
        }

        public bool IsRuleNotOwnedByUniversalWHUser
        {
            get
            {
                return parent.IsRuleNotOwnedByUniversalWHUser;
            }
        }

        public bool IsTimed
        {
            get
            {
                return _type == TimeSegmentType.Timed;
            }
            set
            {
                if (value)
                {
                    _type = TimeSegmentType.Timed;
                    refreshVisualAppointment();
                }

            }
        }
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
        public bool IsWeb
        {
            get
            {
                return _type == TimeSegmentType.Web;
            }
            set
            {
                if (value)
                {
                    _type = TimeSegmentType.Web;
                    refreshVisualAppointment();
                }
            }
        }

        public Func<String,String,Boolean> QuestionMessageService { private get; set; }

        public GlobalActivityPresenterEmbeded[] SelectedActivities
        {
            get
            {
                var result = new GlobalActivityPresenterEmbeded[0];
                // Keeps the order of the loaded list, not the order in which ids were selected.
                if (_activities != null && selectedActivities != null && selectedActivities.Count() > 0)
                {
                    result = _activities.Where(act => selectedActivities.Contains(act.Id)).ToArray();
                }
                return result;
            }
        }

        public AppointmentFace SelectedAppFace
        {
            get
            {
                return _selectedAppFace;
            }
            set
            {
                // Redraws only when the face actually changes.
                if (_selectedAppFace != value)
                {
                    _selectedAppFace = value;
                    refreshVisualAppointment();

                }
            }
        }

        public TimeSpan StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                // Moves the whole segment, keeping its length: start 08:00 and end 13:00 with a
                // new start of 20:00 gives end 25:00, which is 1500 minutes and past a day, so end
                // is clamped to 23:59:59. A negative length puts end before start and also
                // triggers the clamp.
                var sectionSpan = _endTime - _startTime;

                _startTime = value;
                _endTime = value + sectionSpan;

                if(_endTime < _startTime || _endTime.TotalMinutes > 1440)
                {
                    _endTime = new TimeSpan(23, 59, 59);
                }

                OnPropertyChanged("EndTime");
                refreshVisualAppointment();
            }
        }

       
        


        /// <summary>
        /// Relocates the draft to the cursor's date, calendar and time while keeping its current
        /// length. The cursor reference must be an IDateTimeSegmentRef; for any other type c is
        /// null.
        /// </summary>
        public void calenCntl_CursorChangedEvent(object sender, CalendarCntl.CursorChangedEventArgs e)
        {
            TimeSpan timeSpan = EndTime - StartTime;
            CalendarCntl.Contract.IDateTimeSegmentRef c = e.CursorRef as CalendarCntl.Contract.IDateTimeSegmentRef;
            
            TimeSpan startTime = c.Time;
             _date = c.Date;
            _calendarID = c.CalendarId;

            StartTime = startTime;
            EndTime = StartTime + timeSpan;
            // The StartTime setter announces only EndTime, so StartTime is raised here explicitly.
            OnPropertyChanged("StartTime");
            OnPropertyChanged("EndTime");
            refreshVisualAppointment();


        }

        /// <summary>
        /// Hides the editor, detaches the cursor handler and cancels an appointment still in UI
        /// edit. Clearing vApp makes later refreshVisualAppointment calls return at once, so the
        /// handler is not re-attached after Close.
        /// </summary>
        public void Close()
        {
            IsVisible = false;
            calenCntl.CursorChangedEvent -= calenCursorChangedHandler;
            if (vApp != null)
            {
                if(vApp.IsUIActive)
                {
                    vApp.UICancel();
                }
            }


            vApp = null;
        }

        /// <summary>
        /// Must run before Show or any edit, since it supplies the calendar control, the visual
        /// appointment and the brushes that refreshVisualAppointment and LoadFaces use. It raises
        /// no change notifications; Show does that.
        /// </summary>
        public void Initialize(DaySegmentDefPresenter daysegment, IAppEmbededCalendarCntlWrapper calenCntl, AppointmentUICommand cmd, IVisualAppointmentStub visualApp)
        {
            origDaysegment = daysegment;
            this.calenCntl = calenCntl;
            this.cmd = cmd;
            vApp = visualApp;
            calendarBrushes = CalendarBrushes.GetCalendarBrushes();
           
            if (origDaysegment != null)
            {
                _startTime = origDaysegment.BeginTime;
                _endTime = origDaysegment.EndTime;
                _selectedAppFace = origDaysegment.Color;
                _type = origDaysegment.Type;
                _calendarID = origDaysegment.CalendarId;
                _date = origDaysegment.Date;
                // Only ids are kept here; they are matched to presenters once Show loads the
                // activities.
                selectedActivities = origDaysegment.ActivityGroup.Activities.Select(a => a.ID).ToArray();  
                _isUserDaysegment = origDaysegment.IsCurrentUserDaySegment;
            }
            else
            {
                // A new segment defaults to a timed 08:00–13:00 block with the face value cast
                // from -1, and takes its calendar from the visual appointment, so visualApp must
                // be non-null here; _date stays unchanged until a cursor change sets it.
                _startTime = TimeSpan.FromHours(8);
                _endTime = TimeSpan.FromHours(13);
                _selectedAppFace = (AppointmentFace)(-1);
                _type = TimeSegmentType.Timed;
                _calendarID = vApp.CalendarId.HasValue ? vApp.CalendarId.Value : Guid.Empty;
                selectedActivities = new Guid[0];
                // Placeholder with an empty Id and an empty activity group, so Save and
                // getDirtyDaysegment can read origDaysegment; its empty Id is replaced by a new
                // Guid in getDirtyDaysegment.
                origDaysegment = new DaySegmentDefPresenter() { ActivityGroup = new ActivityGroup() };
            }
        }
        public void MoveAllToLeft()
        {
            selectedActivities = new Guid[0];
            NotifyView();
        }

        public void MoveAllToRight()
        {
            selectedActivities = _activities.Select(a => a.Id).ToArray();
            NotifyView();
        }

        /// <summary>
        /// Toggles one activity between the two lists; Union keeps the id array free of duplicates.
        /// </summary>
        public void MoveMeToAnotherSide(GlobalActivityPresenterEmbeded globalAct)
        {
            Guid actId = globalAct.Id;

            if (selectedActivities.Contains(actId))
            {
                selectedActivities = selectedActivities.Where(sa => sa != actId).ToArray();
            }
            else
            {
                selectedActivities = selectedActivities.Union(new Guid[] { actId }).ToArray();
            }

            NotifyView();

        }

        public void MoveSelectedToLeft()
        {
            // Takes ticked items from the selected side only, so ticks on the available side are
            // left alone.
            var forRemove = SelectedActivities.Where(a => a.IsSelected).Select(a => a.Id).ToArray();
            selectedActivities = selectedActivities.Except(forRemove).ToArray();

            NotifyView();
        }

        public void MoveSelectedToRight()
        {
            var forInsert = AvailableActivities.Where(a => a.IsSelected).Select(a => a.Id).ToArray();
            selectedActivities = selectedActivities.Union(forInsert).ToArray();
            NotifyView();
        }

        /// <summary>
        /// Requires Initialize and Show: it draws the final appointment, passes the rebuilt segment
        /// to the parent, copies the appointment Id to the visual appointment, marks it saved and
        /// then closes, which also clears vApp.
        /// </summary>
        public void Save()
        {
            cz.valvivex.com.EBooking.AppointmentCli newApp = getDirtyAppointment(parent.AppointmentConfig);           
            vApp.UIReArrange(newApp); 
            parent.SetDaySegment(getDirtyDaysegment());  
            vApp.Id = newApp.Id;
            vApp.UISaved();

            Close();
        }

        

        public void Show()
        {
            LoadActivities();
            _isVisible = true;
            // An empty property name tells bindings that every property may have changed.
            OnPropertyChanged("");
            if (vApp != null)
            {
                vApp.UIStartEdit();
            }
            if (Reloaded != null)
            {
                Reloaded();
            }
            refreshVisualAppointment();
        }

        /// <summary>
        /// Builds the appointment note: a fixed prefix followed by the selected activity labels
        /// joined with ", ", so activities A and B give the prefix then "A, B"; the result is empty
        /// when nothing is selected.
        /// </summary>
        private string GetActivitiesLabel()
        {
            var result = string.Empty;

            if (selectedActivities != null && selectedActivities.Count() > 0)
            {
                var labels = SelectedActivities.Select(a => a.Label).ToArray();
                result = "Činnosti: " + string.Join(", ", labels);
            }

            return result;
        }
        /// <summary>
        /// Builds a fresh appointment from the current field values on each call; the segment type
        /// becomes its Activity string and the activity labels its Note.
        /// </summary>
        private cz.valvivex.com.EBooking.AppointmentCli getDirtyAppointment(IAppointmentConfig appointmentConfig)
        {
            return new cz.valvivex.com.EBooking.AppointmentCli(appointmentConfig)
            {
                BeginTime = _startTime,
                EndTime = _endTime,
                Id = origDaysegment.Id,
                Date = _date,
                CalendarId = _calendarID,
                Color = SelectedAppFace,
                Activity = DaySegmentDefPresenter.GetTypeString(_type),
                Note = GetActivitiesLabel()
            };
        }

        private DaySegmentDefPresenter getDirtyDaysegment()
        {
            var result = new DaySegmentDefPresenter()
            {
                Id = (origDaysegment.Id == Guid.Empty) ? Guid.NewGuid() : origDaysegment.Id,
                StartTime = _startTime,
                EndTime = _endTime,
                Color = _selectedAppFace,
                Type = _type,
                CalendarId = _calendarID,
                Date = _date,
                ActivityGroup = origDaysegment.ActivityGroup, //will be overwrited
                IsCurrentUserDaySegment = _isUserDaysegment
            };

            // Replaces the group's activities with the models of the selected presenters; needs
            // _activities loaded by Show.
            result.ActivityGroup.Activities = _activities.Where(a => selectedActivities.Contains(a.Id)).Select(a => a.Model).ToArray();

            return result;
        }

        /// <summary>
        /// Left-joins global activities with the user's activity definitions on GlobalActivityID,
        /// sorted by label. A global activity with several matching definitions yields one
        /// presenter per definition; one with none yields a single presenter with a placeholder
        /// definition whose Duration is -1. Each presenter gets this model as its parent.
        /// </summary>
        private void LoadActivities()
        {
            var globalActs = parent.GetGlobalActivities();
            var usrActs = parent.GetUserActivities();



            var acts = from act in globalActs
                       join grp in usrActs on act.ID equals grp.GlobalActivityID into grouping
                       orderby act.Label
                       select new
                       {
                           g = act,
                           globUser = grouping
                       };



            var itm = acts.SelectMany(a => a.globUser.DefaultIfEmpty(new UserActivityDef { Duration = -1 }), (a, item) => new GlobalActivityPresenterEmbeded(this, a.g, item)).ToArray();
            _activities = itm;
        }

        /// <summary>
        /// Creates one face per brush row except the last, so a table of 10 rows gives 9 faces. Row
        /// i takes the label of the category whose Id is i, or i + 100 when appFaces is false, and
        /// an empty label when none matches; brush columns 0 to 2 go to the face.
        /// </summary>
        private void LoadFaces(bool appFaces)
        {
            var cats = parent.GetCategories();


            var brush = calendarBrushes.GetAppBrushesDefs();

            int lim = brush.GetLength(0) - 1;

            _faces = new AppoimtmentFaceItem[lim];

            int idInd = 0;

            for (int i = 0; i < lim; i++)
            {
                idInd = i;
                var label = "";

                if (!appFaces)
                {
                    idInd += 100;
                }

                foreach (var cat in cats)
                {
                    if (cat.Id == idInd)
                    {
                        label = cat.Label;
                        break;
                    }
                }



                _faces[i] = new AppoimtmentFaceItem(i, brush[i, 0], brush[i, 1], brush[i, 2], label);
            }
        }

        /// <summary>
        /// Called after every change to selectedActivities so the view re-reads both lists and the
        /// appointment note is redrawn.
        /// </summary>
        private void NotifyView()
        {
            OnPropertyChanged("AvailableActivities");
            OnPropertyChanged("SelectedActivities");
            refreshVisualAppointment();

        }

        private void OnPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Does nothing until Initialize sets vApp or after Close clears it. Otherwise it rebuilds
        /// the draft and rearranges the visual appointment with the cursor handler detached, so any
        /// cursor change raised during UIReArrange does not re-enter calenCntl_CursorChangedEvent,
        /// which itself calls this method.
        /// </summary>
        private void refreshVisualAppointment()
        {

            if (vApp == null)
                return;

            var newApp = getDirtyAppointment(parent.AppointmentConfig);

            if (calenCursorChangedHandler != null)
            {
                calenCntl.CursorChangedEvent -= calenCursorChangedHandler;
                vApp.UIReArrange(newApp);
                calenCntl.CursorChangedEvent += calenCursorChangedHandler;
            }
        }
    }
}
