/*
 * Lets the user browse calendar groups in a grid and edit one at a time in a detail panel, saving
 * or deleting through the data manager that parent supplies. The control switches between two
 * states held in formIsActive: browsing, where the grid's keys and the New, Edit and Delete
 * buttons work, and editing, where only the name, description and calendar picker are enabled.
 * Focusing the grid always ends editing and refills the detail panel from the selected row, so
 * save, delete and cancel all finish by focusing the grid. Chosen calendars flow from a
 * MultiSelectCalendarsModel subscription into selectedCalendars, which save reads.
 */
using cz.valvivex.com.EBooking;
using CalendarCntl;
using CxControls;
using CxLibrary;
using EBooking.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace EBooking.Forms
{
	public partial class CalendarsGroupsManagement : UserControl, IMultiSelectCalendarsModel
	{
        
        /// <summary>
        /// Rows shown by the grid; loadData clears and refills this same instance, so the binding
        /// set once in dataGridCalendarsGroups_Loaded stays valid.
        /// </summary>
        private readonly ObservableCollection<CalendarsGroupWrapper> dataGridCalendarsGroupsVar = new ObservableCollection<CalendarsGroupWrapper>();
        private readonly Brush focusedListBrush = Brushes.White;
        /// <summary>
        /// Grid background while the grid lacks focus; focusedListBrush is used while it has focus.
        /// </summary>
        private readonly Brush unfocusedListBrush = new SolidColorBrush(Color.FromRgb(227, 234, 242));

        //- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        private bool formIsActive = false;
        /// <summary>
        /// True only while the detail panel edits the selected group rather than a new one; set by
        /// modifyItem and cleared when the grid gets focus, so newItem can rely on it being false.
        /// </summary>
        private bool inModifyMode = false;
        /// <summary>
        /// Set after any successful save or delete and reported when the control closes.
        /// </summary>
        private bool modified = false;

        private ICalendarsGroupsManagementModelParent parent;
        private MultiSelectCalendarsModel selectedCalendarsModel;
        /// <summary>
        /// Kept so UserControl_Unloaded can end the subscription that feeds selectedCalendars.
        /// </summary>
        private IDisposable selectedCalendarsModelselectedCalendarGuidsSubscribtion;

        /// <summary>
        /// Looked up through parent on every access rather than cached.
        /// </summary>
        private ICalendarsGroupsManagement dataManager
        {
            get { return parent.CalendarsGroupsManagementDataManager; }
        }

        /// <summary>
        /// Guids currently ticked in the calendar picker; replaced as a whole by the subscription,
        /// refreshDetailForm and resetForm, and read by save.
        /// </summary>
        private List<Guid> selectedCalendars { get; set; }
        //- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        public CalendarsGroupsManagement(ICalendarsGroupsManagementModelParent parent)
        {
            this.parent = parent;
            InitializeComponent();
            Unloaded += UserControl_Unloaded;

            // The model gets this control as its IMultiSelectCalendarsModel, so it calls back into
            // the members below for the user id and the calendar list.
            selectedCalendarsModel = new MultiSelectCalendarsModel(this, "žádné");
            selectedCalendars = new List<Guid>();
            // Each list the picker model publishes replaces selectedCalendars, keeping it in step
            // with what the user ticks.
            selectedCalendarsModelselectedCalendarGuidsSubscribtion = selectedCalendarsModel.SelectedCalendarGuids.Subscribe(selectedCals => selectedCalendars = selectedCals);
            multiselectCalendars.DataContext = selectedCalendarsModel;
            calendarsGroupsSortByNameCB.DataContext = this;

            // Fills the row collection now; the grid sees it only after
            // dataGridCalendarsGroups_Loaded sets its DataContext.
            loadData();
        }

        //- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        #region IMultiSelectCalendarsModel

        AuthorizedUser IMultiSelectCalendarsModel.ActiveUser
        {
            // A new default AuthorizedUser on every call.
            get { return new AuthorizedUser(); }
        }

        string IMultiSelectCalendarsModel.AisUserId
        {
            get { return dataManager.AisUserId.ToString(); }
        }

        bool IMultiSelectCalendarsModel.ViewAisUserCalendar
        {
            get { return true; }
        }

        List<cz.valvivex.com.EBooking.Calendar> IMultiSelectCalendarsModel.GetAllCalendars()
        {
            return parent.GetAllCalendar();
        }

        #endregion

        [Bindable(true)]
        public bool CalendarsGroupsSortByName
        {
            // The sort preference is stored on parent, not in this control.
            get { return parent.CalendarsGroupsSortByName; }
            set 
            {
                parent.CalendarsGroupsSortByName = value;
                // The checkbox binds two-way to this property, so ticking it re-sorts the grid at
                // once; loadData with no arguments then selects the first row.
                loadData();
            }
        }

        //- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        #region Events

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void dataGridCalendarsGroups_Loaded(object se, RoutedEventArgs e)
        {
            dataGridCalendarsGroups.DataContext = dataGridCalendarsGroupsVar;
        }

        private void dataGridCalendarsGroups_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While editing, Enter, Insert and Delete in the grid do nothing; e.Handled is never
            // set, so the grid still receives the key.
            if (formIsActive) return;

            // Keys are matched by the names of their enum values.
            switch (e.Key.ToString())
            {
                case "Return":
                    modifyItem();
                    e.Handled = true;
                    break;

                case "Insert":
                    newItem();
                    break;

                case "Delete":
                    deleteItem();
                    break;                    
            }
        }

        private void dataGridCalendarsGroups_GotFocus(object sender, RoutedEventArgs e)
        {
            dataGridCalendarsGroups_GotFocus();
        }

        private void dataGridCalendarsGroups_GotFocus()
        {
            // Returning focus to the grid from the editor drops unsaved input by reloading the
            // detail panel from the selected row.
            if(formIsActive) refreshDetailForm();

            inModifyMode = false;
            activeForm(false);

            // Before the grid is bound, its background is left unchanged.
            if (dataGridCalendarsGroups.ItemsSource == null) return;
            setDataGridBackground(focusedListBrush);
        }

        private void dataGridCalendarsGroups_LostFocus(object sender, RoutedEventArgs e)
        {
            setDataGridBackground(unfocusedListBrush);
        }

        private void dataGridCalendarsGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            refreshDetailForm();
        }

        private void dataGridCalendarsGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            modifyItem();       
        }

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            if (formIsActive)
            {
                // While editing, Close (and Escape, see activeForm) cancels by focusing the grid
                // instead of closing.
                dataGridCalendarsGroups.Focus();
                return;
            }

            // Passes "CalendarsGroups" only if a save or delete happened while the control was
            // open, otherwise an empty string.
            this._QuitMyWnd(modified ? "CalendarsGroups" : "");
        }

        private void saveBt_Click(object sender, RoutedEventArgs e)
        {
            save();
        }

        private void newBt_Click(object sender, RoutedEventArgs e)
        {
            newItem();
        }

        private void modifyBt_Click(object sender, RoutedEventArgs e)
        {
            modifyItem();
        }

        private void deleteBt_Click(object sender, RoutedEventArgs e)
        {
            deleteItem();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (selectedCalendarsModelselectedCalendarGuidsSubscribtion != null)
            {
                selectedCalendarsModelselectedCalendarGuidsSubscribtion.Dispose();
                // Set to null so a second Unloaded does nothing.
                selectedCalendarsModelselectedCalendarGuidsSubscribtion = null;
            }
        }

        private void groupNameTb_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void groupDescrTb_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        #endregion

        //- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        #region Methods

        private void loadData(CalendarsGroup selCalendarsGroup = null, int selIndex = 0)
        {
            // Every load rebuilds all wrappers from dataManager.CalendarsGroups; without the name
            // sort the data manager's order is kept.
            var clendarsGroups = dataManager.CalendarsGroups.Select(calendarsGroup => new CalendarsGroupWrapper(calendarsGroup)).ToList();
            if (CalendarsGroupsSortByName)
            {
                clendarsGroups = clendarsGroups.OrderBy(c => c.Name).ToList();
            }

            dataGridCalendarsGroupsVar.Clear();
            foreach (CalendarsGroupWrapper row in clendarsGroups)
            {
                dataGridCalendarsGroupsVar.Add(row);
            }

            // When a group is given, its row is found by Id, searching from the end: with three
            // rows and the match at index 1, selIndex becomes 1; no match leaves i at -1, so
            // nothing is selected.
            if (selCalendarsGroup != null)
            {
                var i = dataGridCalendarsGroupsVar.Count - 1;
                while (i > -1)
                {
                    if (dataGridCalendarsGroupsVar[i].Id == selCalendarsGroup.Id) break;
                    i -= 1;
                }
                selIndex = i;
            }

            // An index past the end is clamped to the last row, e.g. selIndex 5 with three rows
            // becomes 2.
            if ((selIndex > 0) && (selIndex >= dataGridCalendarsGroupsVar.Count))
            {
                selIndex = dataGridCalendarsGroupsVar.Count - 1;
            }
            dataGridCalendarsGroups.SelectedIndex = selIndex;

            dataGridCalendarsGroups.UpdateLayout();
        }

        private void newItem()
        {
            // Editing is switched on before the fields are cleared; inModifyMode is already false
            // here because New can only be reached while the form is inactive.
            activeForm(true);
            resetForm();
        }

        private void modifyItem()
        {
            // The detail panel already mirrors the selected row through SelectionChanged, so only
            // the mode changes here.
            if (dataGridCalendarsGroups.SelectedItem != null) 
            {
                inModifyMode = true;
                activeForm(true);
            }
        }

        private void deleteItem()
        {
            if (dataGridCalendarsGroups.SelectedItem != null)
            {
                // The dialog result is compared by SysName; a null result counts as No.
                var result = (CxButton)this._ShowAsMessageBox("Varování", "Opravdu si přejete smazat vybranou položku?", new[] { CxButton.Yes, CxButton.No }, CxMessageIcons.Error);

                if ((result != null) && (result.SysName == CxButton.Yes.SysName))
                {
                    CalendarsGroupWrapper calendarsGroup = (CalendarsGroupWrapper)dataGridCalendarsGroups.SelectedItem;
                    dataManager.DeleteCalendarsGroup(calendarsGroup.CalendarsGroup);

                    modified = true;
                    // With no arguments, the first row is selected after the reload.
                    loadData();

                    dataGridCalendarsGroups.Focus();
                }
            }
        }
        private void resetForm()
        {
            groupNameTb.Value = "";
            groupDescrTb.Value = "";
            // A fresh empty list is pushed to the picker so it shows no calendars ticked.
            selectedCalendars = new List<Guid>();
            selectedCalendarsModel.SetSelectedCalendarGuids(selectedCalendars);
        }

        private void refreshDetailForm()
        {
            CalendarsGroupWrapper calendarsGroup = (CalendarsGroupWrapper)dataGridCalendarsGroups.SelectedItem;
            if (calendarsGroup == null)
            {
                resetForm();
            }
            else
            {
                groupNameTb.Value = calendarsGroup.Name;
                groupDescrTb.Value = calendarsGroup.Descr;
                // ToList gives selectedCalendars its own list, separate from the wrapper's
                // SelectedCalendars array.
                selectedCalendars = calendarsGroup.SelectedCalendars.ToList();
                selectedCalendarsModel.SetSelectedCalendarGuids(selectedCalendars);
            }
        }

        private void save()
        {
            // Focus moves to the save button, off the editors, before their values are read; the
            // grid is focused only at the end, because grid focus ends editing.
            saveBt.Focus();

            CalendarsGroupWrapper oldcalendarsGroup = null;
            CalendarsGroupWrapper calendarsGroup = null;

            // Chceme ulozit novou hodnotu nebo provest editaci
            if (inModifyMode)
            {
                // The selected wrapper is kept as oldcalendarsGroup for the change check and is
                // passed to SetCalendarsGroup as the previous version.
                oldcalendarsGroup = (CalendarsGroupWrapper)dataGridCalendarsGroups.SelectedItem;
                calendarsGroup = new CalendarsGroupWrapper(new CalendarsGroup(oldcalendarsGroup.CalendarsGroup));
            }
            else
            {
                calendarsGroup = new CalendarsGroupWrapper(new CalendarsGroup());
                // New groups get their Id here, and loadData later uses that Id to select the
                // saved row.
                calendarsGroup.Id = Guid.NewGuid();
            }
            calendarsGroup.Name = groupNameTb.Value.ToString();
            calendarsGroup.Descr = groupDescrTb.Value.ToString();
            calendarsGroup.SelectedCalendars = selectedCalendars.ToArray();

            // An empty string from CrearteChangeRec means nothing changed, so an unchanged edit
            // only ends editing and never calls the data manager.
            if (inModifyMode && calendarsGroup.CrearteChangeRec(oldcalendarsGroup) == "")
            {
                // Nebyla zadna zmena
                dataGridCalendarsGroups.Focus();
                return;
            }

            // Called before SetCalendarsGroup and outside the try, so a fault raised by this call
            // is not handled here.
            dataManager.RevokeCalendarsGroup();
            try
            {
                if (!inModifyMode || !(calendarsGroup.CrearteChangeRec(oldcalendarsGroup) == ""))
                {
                    dataManager.SetCalendarsGroup(calendarsGroup.CalendarsGroup, (oldcalendarsGroup != null) ? oldcalendarsGroup.CalendarsGroup : null);
                }
            }
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> ex)
            {
                string message = string.Empty;
                // Only service faults carrying ExceptionDetail are handled: the server's message
                // is shown if present, otherwise a fixed text, and returning leaves the form
                // active with the user's input intact.
                if (ex.Detail != null)
                {
                    message = ex.Detail.Message;
                }
                else
                {
                    message = "Chyba při ukládání požadavku.";
                }
                this._ShowAsMessageBox("Chyba", message, new[] { CxButton.OK }, CxMessageIcons.Error);
                return;
            }

            modified = true;
            // Reloads and selects the saved group by Id; focusing the grid then leaves edit mode
            // and refreshes the detail panel from that row.
            loadData(calendarsGroup.CalendarsGroup);

            dataGridCalendarsGroups.Focus();
        }

        private void activeForm(bool formIsActive)
        {
            this.formIsActive = formIsActive;

            groupNameTb.IsEnabled = formIsActive;
            groupDescrTb.IsEnabled = formIsActive;
            multiselectCalendars.IsEnabled = formIsActive;

            // Escape follows IsCancel: while editing it triggers closeBt, which cancels the edit,
            // otherwise Xbutton, which closes the control; both buttons run closeBt_Click.
            Xbutton.IsCancel = !formIsActive;
            closeBt.IsCancel = formIsActive;
            saveBt.Visibility = formIsActive ? Visibility.Visible : Visibility.Collapsed;

            // Browsing actions and the sort checkbox are disabled while editing, so the list
            // cannot be reloaded under the row being edited.
            newBt.IsEnabled = !formIsActive;
            modifyBt.IsEnabled = !formIsActive;
            deleteBt.IsEnabled = !formIsActive;
            calendarsGroupsSortByNameCB.IsEnabled = !formIsActive;

            if (formIsActive) groupNameTb.Focus();
        }

        private void setDataGridBackground(Brush color)
        {
            dataGridCalendarsGroups.Background = color;
            // Both the grid area and its rows are painted, so empty space below the rows matches
            // them.
            dataGridCalendarsGroups.RowBackground = color;
        }

        #endregion
    }

    /// <summary>
    /// Converts an id string to its second '_'-separated part, e.g. "x_12_y" gives "12"; a null or
    /// non-string value gives an empty string, and ConvertBack returns null, so the conversion only
    /// works one way.
    /// </summary>
    public class CalendarIDConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var id = value as string;

            var calendarEbookingID = string.Empty;
            if (id != null)
            {
                calendarEbookingID = id.Split('_')[1];
            }

            return calendarEbookingID;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Gives Visible only for a ServiceScriptParam array of length zero; null, other types or
    /// non-empty arrays give Collapsed, and ConvertBack returns null.
    /// </summary>
    public class ParamsLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var _value = value as EbookingContract.ServiceScriptParam[];
            var returnValue = Visibility.Collapsed;
            if (_value != null && _value.Length == 0)
                returnValue = Visibility.Visible;
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
