/*
 * Wraps a UserActivityDef for editing through WPF bindings. The constructor copies the model's
 * values into private fields, and the bound properties change only those copies, never the model.
 * GetDirtyUserActivityDef packs the current edits into a new definition, and GoToPreviousState
 * drops them by copying the model's values back. Choosing a global activity overwrites the label,
 * note and duration and tells the view.
 */
using cz.valvivex.com.EBooking;
using System.ComponentModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EBooking.WorkingHours
{
    public class UserActivityDefPresenter : INotifyPropertyChanged
    {
        /// <summary>
        /// Baseline that GoToPreviousState restores from; this class never writes to it.
        /// </summary>
        UserActivityDef model;

        int _duration;
        Guid _id;
        string _label;
        string _note;
        GlobalActivityDef _selectedActivity;
        string _userName;



        public UserActivityDefPresenter(UserActivityDef model, string username)
        {
            this.model = model;
            _id = model.ID;
            _label = model.Label;
            _userName = username;
            _note = model.Note;
            _duration = model.Duration;
            _selectedActivity = model.GlobalActivity;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        [Bindable(true)]
        public string DurationStr
        {
            get
            {
                string retVal = string.Empty;
                // A negative duration, such as the -1 stored after a failed parse, shows as an
                // empty text box.
                if (_duration >= 0)
                {
                    retVal = _duration.ToString();
                }
                return retVal;
            }
            set
            {
                int duration;
                // Text "12" stores 12 with no notification. Text "abc" stores -1 and raises
                // DurationStr, so the binding reads the getter again and the box shows empty. A
                // parsed "-5" is stored but also shows as empty.
                if (int.TryParse(value, out duration))
                {
                    this._duration = duration;
                }
                else
                {
                    _duration = -1;
                    OnPropertyChanged("DurationStr");
                }
            }
        }
        public Guid Id { get { return _id; } set { _id = value; } }

        [Bindable(true)]
        public string Label { get { return _label; } set { _label = value; } }

        public UserActivityDef Model { get { return model; } }

        [Bindable(true)]
        public string Note { get { return _note; } set { _note = value; } }

        [Bindable(true)]
        public GlobalActivityDef SelectedGlobalActivity
        {
            get { return _selectedActivity; }
            set
            {
                _selectedActivity = value;
                // Setting null clears the selection but keeps the current label, note and
                // duration, and raises no notification.
                if (_selectedActivity != null)
                {
                    _label = _selectedActivity.Label;
                    _note = _selectedActivity.Note;
                    _duration = _selectedActivity.RecommendedDuration;
                    OnPropertyChanged("Label");
                    OnPropertyChanged("Note");
                    OnPropertyChanged("Duration");
                    OnPropertyChanged("DurationStr");
                }
            }
        }

        public string UserName { get { return _userName; } set { _userName = value; } }

        /// <summary>
        /// Builds a new object from the edited fields; UserName is not part of it and the held
        /// model is not touched.
        /// </summary>
        public UserActivityDef GetDirtyUserActivityDef()
        {
            return new UserActivityDef()
            {
                ID = this._id,
                Label = this._label,
                Note = this._note,
                Duration = this._duration,
                GlobalActivity = this._selectedActivity
            };
        }

        /// <summary>
        /// Restores label, note, duration and activity, but not Id or UserName.
        /// </summary>
        public void GoToPreviousState()
        {
            this._label = model.Label;
            this._note = model.Note;
            this._duration = model.Duration;
            this._selectedActivity = model.GlobalActivity;
        }




        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
