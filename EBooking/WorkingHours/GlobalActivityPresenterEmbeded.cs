/*
 * An activity in the two lists of the new day segment form (offered / chosen). A click selects
 * it; a double click moves it to the other list.
 */
using System;
using System.ComponentModel;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    public class GlobalActivityPresenterEmbeded : INotifyPropertyChanged
    {
        private readonly IGlobalActivityPresenterEmbededParent parent;
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public GlobalActivityPresenterEmbeded(IGlobalActivityPresenterEmbededParent parent, GlobalActivityDef model, UserActivityDef userActivity)
        {
            this.parent = parent;
            Model = model;
            UserActivity = userActivity;
        }

        public GlobalActivityDef Model { get; }

        /// <summary>The user's own definition; a duration of -1 means the recommended one applies.</summary>
        public UserActivityDef UserActivity { get; }

        public Guid Id => Model.ID;

        public string Label => Model.Label;

        public int Duration => UserActivity != null && UserActivity.Duration > -1 ? UserActivity.Duration : Model.RecommendedDuration;

        public AppointmentFace Color => Model.Color;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public void MoveToAnotherSide()
        {
            parent.MoveMeToAnotherSide(this);
        }
    }
}
