/*
 * Presents a UserWHInfoDef as an item in a selectable list. It copies UserEsName, the user's name
 * and HasEsCalendar from the model. IsSelected has no backing field: it is worked out by comparing
 * UserAisID with the parent's SelectedItem. For that reason the constructor listens to the
 * parent's PropertyChanged and raises IsSelected again whenever SelectedItem changes.
 * GetDirtyModel packages the edited UserEsName, and GoToPreviousState discards the edits.
 */
using cz.valvivex.com.EBooking;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EBooking.WorkingHours
{
    public class UserWHInfoPresenter : INotifyPropertyChanged
    {
        UserWHInfoDef model;

        IUserWHInfoPresenterParent parent;

        bool _hasEsCalendar;

        string _userEsName;

        string _userName;

        public UserWHInfoPresenter(UserWHInfoDef model, IUserWHInfoPresenterParent parent)
        {
            this.parent = parent;
            // With no parent, no subscription is made. The model must still have a User, because
            // its Name is read below.
            if (parent != null)
            {
                this.parent.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "SelectedItem")
                    {
                        OnPropertyChanged("IsSelected");
                    }
                };
            }
            this.model = model;
            this._userEsName = model.UserEsName;
            this._userName = model.User.Name;
            this._hasEsCalendar = model.HasEsCalendar;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasEsCalendar { get { return _hasEsCalendar; } }

        [Bindable(true)]
        public bool IsSelected
        {
            get
            {
                bool retVal = false;
                // Items match on UserAisID, so two presenters for the same user both report
                // selected.
                if (this.parent.SelectedItem != null && this.parent.SelectedItem.UserAisID == this.UserAisID)
                {
                    retVal = true;
                }
                return retVal;
            }
        }

        public int UserAisID { get { return model.User.AisId; } }

        [Bindable(true)]
        public string UserEsName { get { return _userEsName; } set { _userEsName = value; } }

        [Bindable(true)]
        public string UserName { get { return _userName; } set { _userName = value; } }

        /// <summary>
        /// Only the model's User and the edited UserEsName are passed; an edited UserName is not
        /// carried over.
        /// </summary>
        public UserWHInfoDef GetDirtyModel()
        {
            return new UserWHInfoDef(this.model.User, this.UserEsName);
        }

        public void GoToPreviousState()
        {
            _userEsName = model.UserEsName;
            _userName = model.User.Name;
        }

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
