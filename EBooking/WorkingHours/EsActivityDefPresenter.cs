/*
 * The e-services (online booking) settings of an activity as the activities tab edits them:
 * enabled or not and the label shown to patients. The changes are kept until saved or dropped.
 */
using System;
using System.ComponentModel;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// Holds editable copies of an activity's e-services id, enabled flag and label, taken from the
    /// stored definition when constructed. Bindings change the copies and get change notifications.
    /// GetDirtyEsActivityDef builds a new definition from the copies without touching the stored
    /// one, and GoToPreviousState copies the stored values back.
    /// </summary>
    public class EsActivityDefPresenter : INotifyPropertyChanged
    {
        /// <summary>
        /// The stored definition is only read here, so GoToPreviousState can restore from it at any
        /// time.
        /// </summary>
        private readonly EsActivityDef model;
        private Guid _id;
        private bool _isEnabled;
        private string _label;

        public event PropertyChangedEventHandler PropertyChanged;

        public EsActivityDefPresenter(EsActivityDef model)
        {
            this.model = model;
            _id = model.ID;
            _isEnabled = model.IsEnabled;
            _label = model.Label;
        }

        public Guid Id
        {
            get { return _id; }
            // Setting the id raises no change notification, unlike IsEnabled and Label.
            set { _id = value; }
        }

        [Bindable(true)]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }

        [Bindable(true)]
        public string Label
        {
            get { return _label; }
            set { _label = value; OnPropertyChanged(nameof(Label)); }
        }

        public EsActivityDef Model => model;

        /// <summary>
        /// Returns a new object on each call, so edits reach the stored definition only through
        /// whoever saves this result.
        /// </summary>
        public EsActivityDef GetDirtyEsActivityDef()
        {
            return new EsActivityDef
            {
                ID = _id,
                IsEnabled = _isEnabled,
                Label = _label
            };
        }

        public void GoToPreviousState()
        {
            // The id is not restored and keeps whatever value was last set.
            _isEnabled = model.IsEnabled;
            _label = model.Label;
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged(nameof(Label));
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
