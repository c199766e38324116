/*
 * Shows calendar appointments in a read-only grid with a free-text filter. When a model becomes
 * the DataContext, the view calls Init with its Dispatcher and reapplies the filter each time the
 * model replaces AppointmentsPresenters. Typing in the filter box reapplies it as well. Each pass
 * installs a new predicate on the CollectionViewSource view and writes the number of visible rows
 * back to the model's AppointmentsCount.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;

namespace EBooking.FormsEmbeded
{
	/// <summary>
	/// Interaction logic for AppointmentsSummaryEmbededForm.xaml
	/// </summary>
	public partial class AppointmentsSummaryEmbededForm : UserControl
	{
		private bool presentersObserverSet = false;
		private PropertyChangedEventHandler presentersChangedHandler;

		public AppointmentsSummaryEmbededForm()
		{
			this.Initialized += AppointmentsSummaryEmbededForm_Initialized;
			InitializeComponent();
			this.presentersChangedHandler = (x, args) =>
			{
				if (args.PropertyName == "AppointmentsPresenters")
				{
					this.setViewCollectionFilter();
				}
			};
			this.DataContextChanged += (sender, e) =>
			{
				var oldModel = e.OldValue as AppointmentsSummaryEmbededFormModel;
				if (oldModel != null)
				{
					oldModel.PropertyChanged -= this.presentersChangedHandler;
				}

				var model = this.DataContext as AppointmentsSummaryEmbededFormModel;

				if (model != null)
				{
					model.Init(this.Dispatcher);
					model.PropertyChanged += this.presentersChangedHandler;
				}
			};
		}
	

		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			var formModel = this.DataContext as AppointmentsSummaryEmbededFormModel;

			if (formModel != null)
			{
				formModel.Close();
			}
		}

		private void filterTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.setViewCollectionFilter();
		}

		private void setViewCollectionFilter()
		{
			CollectionViewSource cvs = this.FindResource("cvsAppointments") as CollectionViewSource;
			// Returns early when binding has not yet produced a view, for example when Initialized
			// fires before any DataContext exists.
			if (cvs == null || cvs.View == null)
			{
				return;
			}
			// The text is lowercased once, when the filter is installed, not for each item. A
			// filter of "VISIT" therefore matches a label "Control visit".
			string filterText = (this.filterTextBox != null ? (this.filterTextBox.Text ?? string.Empty) : string.Empty).ToLower();
			cvs.View.Filter = item =>
			{
				if (string.IsNullOrEmpty(filterText))
				{
					return true;
				}

				AppointmentSummaryPresenter p = item as AppointmentSummaryPresenter;
				if (p == null)
				{
					return false;
				}

				// Null fields count as empty strings. When the filter text is non-empty, items
				// that are not presenters are hidden, but they are shown while the text is empty.
				if (!((p.Label ?? string.Empty).ToLower().Contains(filterText)
					|| (p.Calendar ?? string.Empty).ToLower().Contains(filterText)
					|| (p.Date ?? string.Empty).ToLower().Contains(filterText)
					|| (p.TimeFromTo ?? string.Empty).ToLower().Contains(filterText)
					|| (p.Activity ?? string.Empty).ToLower().Contains(filterText)
					|| (p.Note ?? string.Empty).ToLower().Contains(filterText)))
				{
					return false;
				}
				return true;
			};

			var model = this.DataContext as AppointmentsSummaryEmbededFormModel;
			if (model != null)
			{
				// The count enumerates the view with the new filter already applied. For example,
				// 40 presenters of which 3 match sets the count to 3.
				model.AppointmentsCount = cvs.View.Cast<object>().Count();
			}
		}

		private void AppointmentsSummaryEmbededForm_Initialized(object sender, EventArgs e)
		{
			this.setViewCollectionFilter();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}
	}
}
