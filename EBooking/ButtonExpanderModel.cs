/*
 * View model for an expander button that stores no expanded or filter state itself:
 * IsButtonExpanded and IsFiltersModified are read from and written to the parent, and the arrow
 * and dot visibilities are derived from them. The constructor subscribes to the parent's
 * PropertyChanged so that a change of IsFiltersModified is re-raised as
 * FilterModifiedDotVisibility; Dispose removes that handler and should be called before the model
 * is dropped.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace EBooking
{
	public class ButtonExpanderModel : INotifyPropertyChanged, IDisposable
	{
		#region Constructors

		public ButtonExpanderModel(string label, IButtonExpanderModelParent parent)
		{
			this.label = label;
			this.parent = parent;
			// The parent is dereferenced here, so it must not be null when constructing.
			this.parent.PropertyChanged += this.parent_PropertyChanged;

			OnPropertyChanged("Label");
		}

		#endregion

		#region Properties

		public Visibility DownArrowVisibility
		{
			get
			{
				// Collapsed lets the hidden arrow take no layout space, so only one of the two
				// arrows occupies room at a time.
				Visibility isVisible = Visibility.Collapsed;

				if (!IsButtonExpanded)
				{
					isVisible = Visibility.Visible;
				}
				return isVisible;
			}
		}

		public Visibility FilterModifiedDotVisibility
		{
			get
			{
				// Hidden, unlike the arrows' Collapsed, keeps the dot's space reserved, so showing
				// or hiding it does not shift neighbouring elements.
				var isVisible = Visibility.Hidden;
				if (this.IsFiltersModified)
				{
					isVisible = Visibility.Visible;
				}
				return isVisible;
			}
		}

		public bool IsButtonExpanded
		{
			get
			{
				bool isExpanded = false;

				if (this.parent != null)
				{
					isExpanded = this.parent.IsButtonExpanded;
				}
				return isExpanded;
			}

			set
			{
				if (this.parent != null)
				{
					this.parent.IsButtonExpanded = value;
				}

				// All three names are raised because both arrow visibilities are derived from
				// IsButtonExpanded; they fire even when the value is unchanged or there is no
				// parent.
				OnPropertyChanged("IsButtonExpanded");
				OnPropertyChanged("DownArrowVisibility");
				OnPropertyChanged("UpArrowVisibility");
			}
		}

		public bool IsFiltersModified
		{
			get
			{
				var isModified = false;
				if (this.parent != null)
				{
					isModified = parent.IsFiltersModified;
				}
				return isModified;
			}
		}

		public string Label
		{
			get
			{
				return this.label;
			}
		}

		public Visibility UpArrowVisibility
		{
			get
			{
				Visibility isVisible = Visibility.Collapsed;
				if (IsButtonExpanded)
				{
					isVisible = Visibility.Visible;
				}
				return isVisible;
			}
		}

		#endregion
		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public void Dispose()
		{
			this.parent.PropertyChanged -= this.parent_PropertyChanged;
		}

		private void OnPropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}

		private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsFiltersModified")
			{
				OnPropertyChanged("FilterModifiedDotVisibility");
			}
		}

		#region Fields

		private bool isButtonExpanded;
		private bool isFilterModified;

		private string label;

		private IButtonExpanderModelParent parent;


		#endregion
	}
}
