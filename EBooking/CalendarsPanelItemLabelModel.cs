/*
 * Label view model for one calendars-panel item: it holds its own label text and colouring flag,
 * while the checked state, logged-user flag and text size come from the parent, with IsChecked
 * writing straight back to it. It listens to the parent's PropertyChanged and, when TextSizeType
 * changes, raises both text-size flags; Dispose removes that handler.
 */
using EbookingContract;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Resources;

namespace EBooking
{
    public class CalendarsPanelItemLabelModel : INotifyPropertyChanged, IDisposable
    {
        #region Constructors

        public CalendarsPanelItemLabelModel(string Label, bool IsColored, ICalendarsPanelItemLabelModelParent parent)
        {
            this.parent = parent;

            this.Label = Label;
            this.IsColored = IsColored;

            // The parent must not be null, and its event keeps a reference to this label until
            // Dispose unsubscribes.
            parent.PropertyChanged += this.parent_PropertyChanged;
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        [Bindable(true)]
        public bool IsChecked
        {
            get
            {
                return parent.IsChecked;
            }

            set
            {
                // Nothing is raised here, and the parent handler forwards only TextSizeType, so
                // IsChecked notifications are not produced by this class.
                parent.IsChecked = value;
            }
        }

        [Bindable(true)]
        public bool IsColored
        {
            get
            {
                return this.isColored;
            }

            set
            {
                // No change notification is raised, so bindings see a new value only when they
                // read the property again.
                this.isColored = value;
            }
        }

        [Bindable(true)]
        public bool IsLoggedUserCalendar
        {
            get
            {
                return parent.IsLoggedUserCalendar;
            }
        }

        [Bindable(true)]
        public bool IsTextSizeTypeLarge
        {
            get
            {
                // For Normal, both this flag and IsTextSizeTypeSmall are false.
                return parent.TextSizeType == CalendarsPanelTextSizeTypes.Large;
            }
        }

        [Bindable(true)]
        public bool IsTextSizeTypeSmall
        {
            get
            {
                return parent.TextSizeType == CalendarsPanelTextSizeTypes.Small;
            }
        }

        [Bindable(true)]
        public string Label
        {
            get;
            set;
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            parent.PropertyChanged -= this.parent_PropertyChanged;
        }
        private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler is checked for null once and then invoked for both flags, because a
            // text-size change flips them together.
            if (e.PropertyName == "TextSizeType" && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.IsTextSizeTypeLarge)));
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.IsTextSizeTypeSmall)));
            }

        }
        #endregion

        #region Fields

        public bool isColored;
        public ICalendarsPanelItemLabelModelParent parent;

        #endregion
    }
}
