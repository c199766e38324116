/*
 * Editable copy of the calendars-panel settings. The constructor snapshots five values from the
 * parent; the bound properties change only this copy and set a modified flag; Save writes all five
 * back only if something was set. Text size, display-name type and sort type are each exposed as a
 * group of radio-style booleans over one enum field. A setter ignores false, so unchecking an
 * option never clears the choice, while setting true raises change notifications for the whole
 * group so the other options refresh.
 */
using EbookingContract;
using System.ComponentModel;

namespace EBooking
{
	public class CalendarsPanelSettingsModel : INotifyPropertyChanged
	{



		#region Constructors

		public CalendarsPanelSettingsModel(ICalendarsPanelSettingsModel parent)
		{
			this.parent = parent;
			this.isCalendarsPanelRadioMode = this.parent.IsCalendarsPanelRadioMode;
			this.calendarsPanelTextSizeType = this.parent.CalendarsPanelTextSizeType;
			this.calendarsPanelDisplNameType = this.parent.CalendarsPanelDisplNameType;
			this.deactivateLoggedUserCalendar = this.parent.DeactivateLoggedUserCalendar;
			this.calendarsPanelSortType = this.parent.CalendarsPanelSortType;
		}

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Properties

		[Bindable(true)]
		public bool? CalendarsPanelTextSizeLarge
		{
			get
			{
				// The getter is never null; it is true only for the option that matches the stored
				// enum value.
				return (bool?)(this.calendarsPanelTextSizeType == CalendarsPanelTextSizeTypes.Large);
			}

			set
			{
				// Null and false are ignored, so only the option being selected changes the field.
				// For example, choosing Large while Normal is set ends with Large stored and all
				// three notifications raised.
				if (value != true) return;
				// The flag is set even when the chosen value equals the current one, so
				// reselecting an option still makes Save write.
				this.modified = true;
				this.calendarsPanelTextSizeType = CalendarsPanelTextSizeTypes.Large;

				propertyChanged("CalendarsPanelTextSizeNormal");
				propertyChanged("CalendarsPanelTextSizeSmall");
				propertyChanged("CalendarsPanelTextSizeLarge");
			}
		}

		[Bindable(true)]
		public bool? CalendarsPanelTextSizeNormal
		{
			get
			{
				return (bool?)(this.calendarsPanelTextSizeType == CalendarsPanelTextSizeTypes.Normal);
			}
			set
			{
				if (value != true) return;
				this.modified = true;
				this.calendarsPanelTextSizeType = CalendarsPanelTextSizeTypes.Normal;

				propertyChanged("CalendarsPanelTextSizeNormal");
				propertyChanged("CalendarsPanelTextSizeSmall");
				propertyChanged("CalendarsPanelTextSizeLarge");
			}
		}

		[Bindable(true)]
		public bool? CalendarsPanelTextSizeSmall
		{
			get
			{
				return (bool?)(this.calendarsPanelTextSizeType == CalendarsPanelTextSizeTypes.Small);
			}

			set
			{
				if (value != true) return;
				this.modified = true;
				this.calendarsPanelTextSizeType = CalendarsPanelTextSizeTypes.Small;

				propertyChanged("CalendarsPanelTextSizeNormal");
				propertyChanged("CalendarsPanelTextSizeSmall");
				propertyChanged("CalendarsPanelTextSizeLarge");
			}
		}

		[Bindable(true)]
		public bool CalendarsPanelDisplNameByLength
		{
			get
			{
				return this.calendarsPanelDisplNameType == CalendarsPanelDisplNameTypes.ByLength;
			}
			set
			{
				// Same pattern as the text-size group, but with plain bool: false is ignored and
				// true switches the enum and refreshes all three display-name options.
				if (!value) return;
				this.modified = true;
				this.calendarsPanelDisplNameType = CalendarsPanelDisplNameTypes.ByLength;

				propertyChanged("CalendarsPanelDisplNameByLength");
				propertyChanged("CalendarsPanelDisplNameFull");
				propertyChanged("CalendarsPanelDisplNameShort");
			}
		}

		[Bindable(true)]
		public bool CalendarsPanelDisplNameFull
		{
			get
			{
				return this.calendarsPanelDisplNameType == CalendarsPanelDisplNameTypes.FullName;
			}

			set
			{
				if (!value) return;
				this.modified = true;
				this.calendarsPanelDisplNameType = CalendarsPanelDisplNameTypes.FullName;

				propertyChanged("CalendarsPanelDisplNameByLength");
				propertyChanged("CalendarsPanelDisplNameFull");
				propertyChanged("CalendarsPanelDisplNameShort");
			}
		}

		[Bindable(true)]
		public bool CalendarsPanelDisplNameShort
		{
			get
			{
				return this.calendarsPanelDisplNameType == CalendarsPanelDisplNameTypes.ShortName;
			}
			set
			{
				if (!value) return;
				this.modified = true;
				this.calendarsPanelDisplNameType = CalendarsPanelDisplNameTypes.ShortName;

				propertyChanged("CalendarsPanelDisplNameByLength");
				propertyChanged("CalendarsPanelDisplNameFull");
				propertyChanged("CalendarsPanelDisplNameShort");
			}
		}

		[Bindable(true)]
		public bool DeactivateLoggedUserCalendar
		{
			get
			{
				return this.deactivateLoggedUserCalendar;
			}

			set
			{
				// These two setters raise no PropertyChanged; they only mark the copy modified and
				// store the value.
				this.modified = true;
				this.deactivateLoggedUserCalendar = value;
			}
		}

		[Bindable(true)]
		public bool IsCalendarsPanelRadioMode
		{
			get
			{
				return this.isCalendarsPanelRadioMode;
			}

			set
			{
				this.modified = true;
				this.isCalendarsPanelRadioMode = value;
			}
		}

		[Bindable(true)]
		public bool CalendarsPanelSortCustom
		{
			get
			{
				return this.calendarsPanelSortType == CalendarsPanelSortTypes.Custom;
			}
			set
			{
				// Sort options follow the same rule: only true switches the sort type, then all
				// three sort flags are re-raised.
				if (!value) return;
				this.modified = true;
				this.calendarsPanelSortType = CalendarsPanelSortTypes.Custom;

				propertyChanged("CalendarsPanelSortCustom");
				propertyChanged("CalendarsPanelSortByShortName");
				propertyChanged("CalendarsPanelSortByFullName");
			}
		}

		[Bindable(true)]
		public bool CalendarsPanelSortByFullName
		{
			get
			{
				return this.calendarsPanelSortType == CalendarsPanelSortTypes.FullName;
			}

			set
			{
				if (!value) return;
				this.modified = true;
				this.calendarsPanelSortType = CalendarsPanelSortTypes.FullName;

				propertyChanged("CalendarsPanelSortCustom");
				propertyChanged("CalendarsPanelSortByShortName");
				propertyChanged("CalendarsPanelSortByFullName");
			}
		}

		[Bindable(true)]
		public bool CalendarsPanelSortByShortName
		{
			get
			{
				return this.calendarsPanelSortType == CalendarsPanelSortTypes.ShortName;
			}
			set
			{
				if (!value) return;
				this.modified = true;
				this.calendarsPanelSortType = CalendarsPanelSortTypes.ShortName;

				propertyChanged("CalendarsPanelSortCustom");
				propertyChanged("CalendarsPanelSortByShortName");
				propertyChanged("CalendarsPanelSortByFullName");
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Writes all five values back together, including ones the user never touched, which still
		/// hold their constructor snapshots. For example, picking Small and then Normal leaves
		/// Normal stored, and Save writes Normal plus the four unchanged values. When nothing was
		/// set, the parent is not touched. The flag is not reset, so a later Save writes again.
		/// </summary>
		public void Save()
		{
			if (this.modified)
			{
				this.parent.CalendarsPanelTextSizeType = this.calendarsPanelTextSizeType;
				this.parent.CalendarsPanelDisplNameType = this.calendarsPanelDisplNameType;
				this.parent.DeactivateLoggedUserCalendar = this.DeactivateLoggedUserCalendar;
				this.parent.IsCalendarsPanelRadioMode = this.IsCalendarsPanelRadioMode;
				this.parent.CalendarsPanelSortType = this.calendarsPanelSortType;
			}

		}

		private void propertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		#endregion

		#region Fields

		public ICalendarsPanelSettingsModel parent;
		private CalendarsPanelTextSizeTypes calendarsPanelTextSizeType;
		private CalendarsPanelDisplNameTypes calendarsPanelDisplNameType;
		private bool deactivateLoggedUserCalendar;
		private bool isCalendarsPanelRadioMode;
		/// <summary>
		/// Set by every setter that accepts a value and never cleared within this class.
		/// </summary>
		private bool modified;
		private CalendarsPanelSortTypes calendarsPanelSortType;

		#endregion
	}
}
