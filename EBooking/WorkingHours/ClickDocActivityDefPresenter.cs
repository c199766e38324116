/*
 * Keeps an editable copy of one ClickDocActivityDef's values next to the model they came from. The
 * constructor copies the model's fields, and edits change only those copies.
 * GetDirtyClickDocActivityDef packages the current copies as a new definition. GoToPreviousState
 * copies the model's values back, which discards the edits.
 */
using System;
using System.ComponentModel;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public class ClickDocActivityDefPresenter : INotifyPropertyChanged
    {
        #region Fields
        ClickDocActivityDef model;

        string _clickDocId;
        Guid _id;
        bool _isEnabled;
        bool _isSync;
        GlobalActivityDef _selectedActivity;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors
        /// <summary>
        /// The model must not be null, since its fields are read here; it is kept so that later
        /// reverts have a source.
        /// </summary>
        public ClickDocActivityDefPresenter(ClickDocActivityDef model)
        {
            this.model = model;

            _id = model.ID;
            _selectedActivity = model.GlobalActivity;
            _clickDocId = model.ClickDocID;
            _isEnabled = model.IsEnabled;
            _isSync = model.IsSync;
        }
        #endregion

        #region Properties

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [Bindable(true)]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        public bool IsSync
        {
            get { return _isSync; }
            set { _isSync = value; }
        }

        public ClickDocActivityDef Model
        {
            get { return model; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a fresh object from the working copies, so the held model is not changed.
        /// </summary>
        public ClickDocActivityDef GetDirtyClickDocActivityDef()
        {
            return new ClickDocActivityDef
            {
                ID = this._id,
                GlobalActivity = this._selectedActivity,
                ClickDocID = this._clickDocId,
                IsEnabled = this._isEnabled,
                IsSync = this._isSync
            };
        }

        #endregion

        /// <summary>
        /// Restores every copied field except Id; with no model, nothing changes.
        /// </summary>
        internal void GoToPreviousState()
        {
            if (model != null)
            {
                _selectedActivity = model.GlobalActivity;
                _clickDocId = model.ClickDocID;
                _isEnabled = model.IsEnabled;
                _isSync = model.IsSync;
            }

        }
    }
}
