/*
 * One activity in the activities tab of the working-hours editor: the activity shared by all
 * users (GlobalActivityDef), the edited user's own duration for it (UserActivityDef), and its
 * e-services and ClickDoc settings. Edits stay in the presenter until GetDirty... builds the
 * definitions to save, or GoToPreviousState drops them.
 */
using System;
using System.ComponentModel;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Keeps editable copies of a shared activity's fields next to three child presenters: the
    /// edited user's own duration, the e-services settings and the further booking settings. The
    /// constructor builds the children and then calls GoToPreviousState, which fills the copies
    /// from the stored definition and resets each child, so everything starts in the saved state.
    /// Setters raise change notifications, and three of them also ask the parent to refresh which
    /// fields are editable. GetDirtyGlobalActivityDef assembles a new definition from the copies
    /// and the e-services child's current values.
    /// </summary>
    public class GlobalActivityPresenter : INotifyPropertyChanged
    {
        private readonly IGlobalActivityPresenterParent parent;
        private readonly GlobalActivityDef model;

        private Guid _id;
        private string _label;
        private string _note;
        private int _recommendedDuration;
        private bool _isNoPatEvent;
        private AppointmentFace _color;
        private AppointmentFace _colorEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public GlobalActivityPresenter(IGlobalActivityPresenterParent parent, GlobalActivityDef model, UserActivityDef userActivity, ClickDocActivityDef clickDocActivity)
        {
            this.parent = parent;
            this.model = model;
            // When there is no user, the child gets a null name.
            UserActivity = new UserActivityDefPresenter(userActivity, parent.User != null ? parent.User.Name : null);
            // An activity without e-services settings gets an empty definition, so the child
            // always has something to read and restore from.
            EsActivity = new EsActivityDefPresenter(model.EsActivity ?? new EsActivityDef());
            ClickDocActivity = new ClickDocActivityDefPresenter(clickDocActivity);
            // Starts empty; the setter is the only way it gets filled.
            AllUserActivities = new UserActivityDefPresenter[0];
            // This must come after the children are built, because it resets them too; its
            // null-named notification also refreshes every binding.
            GoToPreviousState();
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public GlobalActivityDef Model => model;

        [Bindable(true)]
        public string Label
        {
            get { return _label; }
            set { _label = value; OnPropertyChanged(nameof(Label)); }
        }

        [Bindable(true)]
        public string Note
        {
            get { return _note; }
            set { _note = value; OnPropertyChanged(nameof(Note)); }
        }

        [Bindable(true)]
        public int RecommendedDuration
        {
            get { return _recommendedDuration; }
            set
            {
                _recommendedDuration = value;
                OnPropertyChanged(nameof(RecommendedDuration));
                // RealDuration follows this value whenever the user has no own duration, so it is
                // notified as well. For example, with a user duration of -1 and a recommended 20
                // set to 25, RealDuration goes from 20 to 25; with a user duration of 30 it stays
                // 30.
                OnPropertyChanged(nameof(RealDuration));
            }
        }

        [Bindable(true)]
        public bool IsNoPatEvent
        {
            get { return _isNoPatEvent; }
            set
            {
                _isNoPatEvent = value;
                OnPropertyChanged(nameof(IsNoPatEvent));
                // The parent is told after the notification, so it sees the new value when it
                // works out which fields are editable.
                parent.RefreshFieldEditable(nameof(IsNoPatEvent));
            }
        }

        [Bindable(true)]
        public AppointmentFace Color
        {
            get { return _color; }
            set { _color = value; OnPropertyChanged(nameof(Color)); }
        }

        [Bindable(true)]
        public AppointmentFace ColorEvent
        {
            get { return _colorEvent; }
            set { _colorEvent = value; OnPropertyChanged(nameof(ColorEvent)); }
        }

        /// <summary>The edited user's own definition; a duration of -1 means the recommended one applies.</summary>
        public UserActivityDefPresenter UserActivity { get; }

        public EsActivityDefPresenter EsActivity { get; }

        public ClickDocActivityDefPresenter ClickDocActivity { get; }

        /// <summary>Other users' own durations of this activity.</summary>
        public UserActivityDefPresenter[] AllUserActivities { get; set; }

        /// <summary>The user has an own duration for the activity.</summary>
        public bool IsUserActivity => UserActivity.Duration > -1;

        /// <summary>The duration that applies to the user.</summary>
        public int RealDuration => IsUserActivity ? UserActivity.Duration : _recommendedDuration;

        [Bindable(true)]
        public bool EsActivityEnabled
        {
            get { return EsActivity.IsEnabled; }
            set
            {
                // The child raises its own IsEnabled notification and the next line raises this
                // wrapper's name, so bindings to either one update.
                EsActivity.IsEnabled = value;
                OnPropertyChanged(nameof(EsActivityEnabled));
                parent.RefreshFieldEditable(nameof(EsActivityEnabled));
            }
        }

        [Bindable(true)]
        public bool ClickDocActivityEnabled
        {
            get { return ClickDocActivity.IsEnabled; }
            set
            {
                // This works the same way as EsActivityEnabled: the child is changed, then the
                // wrapper is notified and the parent refreshes editability.
                ClickDocActivity.IsEnabled = value;
                OnPropertyChanged(nameof(ClickDocActivityEnabled));
                parent.RefreshFieldEditable(nameof(ClickDocActivityEnabled));
            }
        }

        /// <summary>
        /// State is copied unchanged from the stored definition. The user duration and the further
        /// booking settings are not part of this result.
        /// </summary>
        public GlobalActivityDef GetDirtyGlobalActivityDef()
        {
            return new GlobalActivityDef
            {
                ID = _id,
                Label = _label,
                Note = _note,
                RecommendedDuration = _recommendedDuration,
                IsNoPatEvent = _isNoPatEvent,
                Color = _color,
                ColorEvent = _colorEvent,
                State = model.State,
                EsActivity = EsActivity.GetDirtyEsActivityDef()
            };
        }

        /// <summary>Drops the edits: the values of the stored definitions come back.</summary>
        public void GoToPreviousState()
        {
            // Unlike in EsActivityDefPresenter, the id is restored here too.
            _id = model.ID;
            _label = model.Label;
            _note = model.Note;
            _recommendedDuration = model.RecommendedDuration;
            _isNoPatEvent = model.IsNoPatEvent;
            _color = model.Color;
            _colorEvent = model.ColorEvent;
            UserActivity.GoToPreviousState();
            EsActivity.GoToPreviousState();
            ClickDocActivity.GoToPreviousState();
            // A null property name tells bindings that every property changed, which covers
            // RealDuration and the two wrapped enabled flags.
            OnPropertyChanged(null);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
