/*
 * Lists online-booked appointments awaiting approval in a read-only grid, bound through a
 * CollectionViewSource to the model's presenter collection. When a model becomes the DataContext,
 * the view attaches a collection listener, calls Init with its Dispatcher and reacts to the
 * model's property changes. Grid selection is pushed into the model's DataGridSelectedItem. F9
 * asks the model to open the patient for the current item and shows any message it returns. A
 * double-click on a selected row asks the model to select that appointment in the calendar, and a
 * right-click first selects the row under the pointer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.ComponentModel;
using CxControls;

namespace EBooking.FormsEmbeded
{
	/// <summary>
	/// Interaction logic for ClickDocAppForApprovalSumEmbededForm.xaml
	/// </summary>
	public partial class ClickDocAppForApprovalSumEmbededForm : UserControl
	{
		/// <summary>
		/// Ensures the CollectionChanged handler is attached at most once for this control's
		/// lifetime, even when the model raises several presenter changes or the DataContext is set
		/// again.
		/// </summary>
		private bool presentersObserverSet = false;

		private PropertyChangedEventHandler modelPropertyChangedHandler;

		public ClickDocAppForApprovalSumEmbededForm()
		{
			this.Initialized += ClickDocAppForApprovalSumEmbededForm_Initialized;
			InitializeComponent();
			this.DataContextChanged += (sender, e) =>
			{
				var oldModel = e.OldValue as ClickDocAppForApprovalSumEmbededFormModel;
				if (oldModel != null && this.modelPropertyChangedHandler != null)
				{
					oldModel.PropertyChanged -= this.modelPropertyChangedHandler;
					this.modelPropertyChangedHandler = null;
				}
				var model = this.DataContext as ClickDocAppForApprovalSumEmbededFormModel;
				if (model != null)
				{
					// The presenter collection may still be null here; in that case the listener
					// is attached later, when the model announces a new
					// ClickDocAppForApprovalPresenters.
					this.setPresentersCollectionListener(model);
					model.Init(this.Dispatcher);
					this.modelPropertyChangedHandler = (x, args) =>
					{
						switch (args.PropertyName)
						{
							case "ClickDocAppForApprovalPresenters":
								setViewCollectionFilter();
								this.setPresentersCollectionListener(model);
								this.tryToRefreshDatagridViewCollection();
								break;

							case "IsFiltersModified":
								// When the model reports that its filters changed, the grid's
								// current selection is sent to the model again.
								this.datagrid_selectedCellsChangedCore();
								break;
							case "DataGridSelectedItem":
								break;

							default:
								break;
						}
					};
					model.PropertyChanged += this.modelPropertyChangedHandler;
				}
			};
		}

		private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+F9 is left alone. F9 alone or with other modifiers is marked handled even
			// without a model, so it never reaches the inner controls.
			if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
			{
				if (e.Key == Key.F9)
				{
					var formModel = this.DataContext as ClickDocAppForApprovalSumEmbededFormModel;
					if (formModel != null)
					{
						string openPatientResult;
						// The model reports through the out string; a null or empty result means
						// there is nothing to show.
						formModel.PatientOpenForCurrentClickDocAppForApproval(out openPatientResult);
						if (!string.IsNullOrEmpty(openPatientResult))
						{
							this.formLabel._ShowAsMessageBox("Informace", openPatientResult,
								new CxButton[] { CxButton.OK }, CxMessageIcons.Help,
								ParkingMode.TopLeftInOverlayed);
						}
					}
					e.Handled = true;
				}
			}
		}

		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			var formModel = this.DataContext as ClickDocAppForApprovalSumEmbededFormModel;

			if (formModel != null)
			{
				formModel.Close();
			}
		}

		private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (sender is DataGrid)
			{
				// A double-click while no row is selected does nothing.
				if ((sender as DataGrid).SelectedItem != null)
				{
					var model = this.DataContext as ClickDocAppForApprovalSumEmbededFormModel;
					if (model != null)
					{
						model.SelectAppointmentInCalendarCtnl();
					}
				}
			}
		}

		private void dataGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{

		}

		private void dataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			focusDatagridRow(sender, e);
		}

		private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{

		}

		private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			datagrid_selectedCellsChangedCore();
		}

		void datagrid_selectedCellsChangedCore()
		{
			var model = this.DataContext as ClickDocAppForApprovalSumEmbededFormModel;
			if (model != null)
			{
				// Only a presenter object is sent. A null selection or any other item type leaves
				// the model's previous selection in place.
				if (this.dataGrid.SelectedItem != null)
				{
					if (this.dataGrid.SelectedItem is ClickDocAppForApprovalPresenter)
					{
						model.DataGridSelectedItem = (ClickDocAppForApprovalPresenter)this.dataGrid.SelectedItem;
					}
				}
			}
		}

		private void Debug_Click(object sender, RoutedEventArgs e)
		{
			var model = this.DataContext as ClickDocAppForApprovalSumEmbededFormModel;
		}

		private void focusDatagridRow(object sender, MouseButtonEventArgs e)
		{
			// Walks up the visual tree from the clicked element to the enclosing cell.
			// Right-clicks that land outside any cell change nothing.
			DependencyObject original = (DependencyObject)e.OriginalSource;
			while (original != null && !(original is DataGridCell))
			{
				original = VisualTreeHelper.GetParent(original);
			}
			if (original != null)
			{
				if (original is DataGridCell)
				{
					(original as DataGridCell).Focus();
					while (original != null && !(original is DataGridRow))
					{
						original = VisualTreeHelper.GetParent(original);
					}

					DataGridRow row = original as DataGridRow;
					// Selecting the row's data item also raises SelectedCellsChanged, which in
					// turn updates the model's selection.
					this.dataGrid.SelectedItem = row.DataContext;
				}
			}
		}

		private void setPresentersCollectionListener(ClickDocAppForApprovalSumEmbededFormModel model)
		{
			// Does nothing while the collection is null, and does nothing once a listener has been
			// attached.
			if (model.ClickDocAppForApprovalPresenters != null && !this.presentersObserverSet)
			{
				model.ClickDocAppForApprovalPresenters.CollectionChanged +=
					(sender, args) =>
					{
						this.setViewCollectionFilter();
					};
				this.presentersObserverSet = true;
			}
		}

		private void setViewCollectionFilter()
		{
		}

		private void tryToRefreshDatagridViewCollection()
		{
			// The refresh is queued on the Dispatcher instead of running inline, so it runs after
			// the current property-change notification returns. It is skipped when the resource or
			// its view does not exist.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				CollectionViewSource cvs = this.FindResource("cvsClickDocAppsForApproval") as CollectionViewSource;
				if (cvs != null && cvs.View != null)
				{
					cvs.View.Refresh();
				}
			}));
		}

		private void ClickDocAppForApprovalSumEmbededForm_Initialized(object sender, EventArgs e)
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
