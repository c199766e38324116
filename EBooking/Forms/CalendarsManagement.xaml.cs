/*
 * Lists calendars from the data manager in a grid, shows the selected one in a detail panel, and
 * saves edits back through the same manager. The control switches between a browse mode and an
 * edit mode (activeForm), and `formIsActive` records which one applies. Focusing the grid always
 * drops back to browse mode and reloads the detail panel from the selected row, which is how
 * unsaved edits are discarded. Every filter change runs loadData, which rebuilds the shared
 * `dataGridVar` collection bound to the grid. The filter text box reloads only after a 300 ms
 * pause in typing. After a successful save, the saved calendar is reselected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using cz.valvivex.com.EBooking;
using CxControls;
using EbookingContract;

namespace EBooking.Forms
{
    /// <summary>
    /// Interaction logic for CalendarsManagement.xaml
    /// </summary>
    public partial class CalendarsManagement : UserControl
    {
        /// <summary>
        /// The parent must be stored first, because dataManager and permissionManger read it. The
        /// filter timer is created only after the first loadData, so text changes before that point
        /// are ignored by the null check in calendarsFilterTb_TextChanged.
        /// </summary>
        public CalendarsManagement(ICalendarsManagementModelParent parent)
        {
            this.parent = parent;

            InitializeComponent();

            smsTemplateModel = this.createSmsTemplateModel(parent.AllSmsTemplates);
            this.smsTemplateCombo.DataContext = smsTemplateModel;

            this.personsCb.Value = true;
            this.roomsCb.Value = true;
            this.OnlyActualCb.Value = true;
            cbOnlyUsrActiveCals.Value = false;

            // The user list is fetched once here and is only used later to turn a calendar's owner
            // id into a display name in refreshDetailForm.
            users = dataManager.GetUsers(dataManager.InitialAisUserId, Environment.MachineName);

            loadData();

            calendarsFilterThrottleTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(CalendarsManagement.CALENDARS_FILTER_THROTTLE_TIMEOUT)
            };
            // The timer is one-shot: it stops itself before reloading, so each burst of typing
            // causes exactly one reload.
            calendarsFilterThrottleTimer.Tick += (s, e) =>
            {
                calendarsFilterThrottleTimer.Stop();
                loadData();
            };

            // Stopping and nulling the timer on unload means later filter text changes no longer
            // schedule reloads.
            this.Unloaded += (s, e) =>
            {
                if (calendarsFilterThrottleTimer != null) {
                    calendarsFilterThrottleTimer.Stop();
                    calendarsFilterThrottleTimer = null;
                }
            };
        }

        /// <summary>
        /// This is the single collection the grid shows through its DataContext and `{Binding}`;
        /// loadData clears and refills it in place rather than replacing it.
        /// </summary>
        private ObservableCollection<CalendarActiveWrapper> dataGridVar = new ObservableCollection<CalendarActiveWrapper>();
        Brush focusedListBrush = Brushes.White;
        Brush unfocusedListBrush = new SolidColorBrush(Color.FromRgb(227, 234, 242));
        Brush selectCHBBrush = Brushes.White;
        Brush unselectCHBBrush = new SolidColorBrush(Color.FromRgb(29, 44, 65));
        /// <summary>
        /// True while the detail panel is in edit mode (new or modify); set only by activeForm.
        /// </summary>
        private bool formIsActive;
        /// <summary>
        /// Set after any successful save and passed to the close call so the caller can tell that
        /// calendars changed.
        /// </summary>
        private bool modified;
        /// <summary>
        /// Distinguishes editing the selected calendar (true) from creating a new one (false) when
        /// save runs.
        /// </summary>
        private bool modify;
        List<cz.valvivex.com.EBooking.User> users = new List<cz.valvivex.com.EBooking.User>();

		/// <summary>
		/// A missing (null) parent setting is treated as false, so the logged user's own calendar
		/// stays locked active unless the parent explicitly allows deactivation.
		/// </summary>
		public bool DeactivateLoggedUserCalendar {
			get {
				bool ret = false;
				if (parent.DeactivateLoggedUserCalendar.HasValue) {
					ret = parent.DeactivateLoggedUserCalendar.Value;
				}
				return ret;
			}
		}

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {

            // In edit mode, Close acts as cancel: focusing the grid triggers dataGrid_GotFocus,
            // which reloads the detail panel from the selection and returns to browse mode.
            if (formIsActive)
            {
                dataGrid.Focus();
                return;
            }

            this._QuitMyWnd(modified ? "Calendar" : "");
        }


        private void dataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            dataGrid_GotFocus();
        }

		/// <summary>
		/// Entering the grid always leaves edit mode. If it was active, the panel is first refilled
		/// from the selected row so typed changes are thrown away.
		/// </summary>
		private void dataGrid_GotFocus() {
			if (formIsActive) {
				this.refreshDetailForm();
			}

			// The flag stays true when nothing is selected or the selection is a room, and
			// activeForm then hides the owner fields.
			bool resourceTypePerson = true;
			CalendarActiveWrapper selectedCalendar = (CalendarActiveWrapper)dataGrid.SelectedItem;
			if (selectedCalendar != null) {
				resourceTypePerson = selectedCalendar.ResourceType == cz.valvivex.com.EBooking.ResourceType.Room;
			}

			modify = false;
			activeForm(false, resourceTypePerson);

			if (dataGrid.ItemsSource == null) {
				return;
			}

			this.setDataGridBackground(focusedListBrush);
		}

		private void calendarNameTb_TextChanged(object sender, TextChangedEventArgs e) {
        }
		/// <summary>
		/// Restarting the timer on each keystroke pushes the reload to 300 ms after the last
		/// keystroke. Example: typing three letters 100 ms apart gives one reload about 500 ms
		/// after the first letter.
		/// </summary>
		private void calendarsFilterTb_TextChanged(object sender, TextChangedEventArgs e) {

			if (calendarsFilterThrottleTimer != null) {
				this.calendarsFilterThrottleTimer.Stop();
				this.calendarsFilterThrottleTimer.Start();
			}
		}
	    /// <summary>
	    /// Clearing the text raises TextChanged, so the list reloads through the same throttle.
	    /// </summary>
	    private void calendarsFilterClearBt_Click(object sender, RoutedEventArgs e) {
		    this.calendarsFilterTb.Text = "";
		}
        private void cbOnlyUsrActiveCals_ValueChanged(object sender, RoutedEventArgs e)
        {
            loadData();
            dataGrid.Focus();
        }
        private void dataGrid_Loaded(Object se, RoutedEventArgs e)
        {

            // When the grid itself (not a cell) gets keyboard focus, focus is moved into the
            // selected row, or the first row if none is selected, so arrow keys work at once.
            dataGrid.IsKeyboardFocusedChanged += (sender, ev) => {
                var grid = sender as DataGrid;
                if (grid != null && grid.Items.Count > 0 && grid.IsKeyboardFocused && grid.IsKeyboardFocusWithin)
                {
                    var row = grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem ?? grid.Items[0]) as DataGridRow;
                    if (row != null)
                    {
                        row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
            };

            // Setting the DataContext here is what makes the grid show `dataGridVar`.
            dataGrid.DataContext = dataGridVar;

        }

        private void dataGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            setDataGridBackground(unfocusedListBrush);
        }


        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            modifyItem();
        }
        /// <summary>
        /// Insert and Enter work only in browse mode; in edit mode the keys are left to the grid.
        /// </summary>
        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (formIsActive)
            {
                return;
            }

            string key = e.Key.ToString();

            switch (key)
            {
                case "Insert": 
                    newItem();
                    break;
                case "Return":
                    modifyItem();
                    e.Handled = true;
                    break;
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            refreshDetailForm();
        }

        /// <summary>
        /// Rebuilds the visible list from all calendars: disabled ones sort after enabled ones,
        /// then by name. Each calendar must pass the name filter, the person/room boxes, the
        /// only-current box and the only-user-active box. Afterwards the row is reselected by
        /// calendar id when `selCal` is given, otherwise by `selIndex`.
        /// </summary>
        private void loadData(cz.valvivex.com.EBooking.Calendar selCal = null, int selIndex = 0)
        {
            List<CalendarActiveWrapper> cs = dataManager.Calendars.Select(cal => new CalendarActiveWrapper(cal, this.parent)).OrderBy(c => c.IsDisabled).ThenBy(c => c.Name).ToList();
            dataGridVar.Clear();
            foreach (CalendarActiveWrapper c in cs)
            {
                int compareRes = -1;
                string fileterText = this.calendarsFilterTb.Text.Trim();
                try
                {
                    
                    // The name is matched in two forms: re-encoded through ISO-8859-8 and read
                    // back as UTF-8, and as stored. A calendar is kept if either contains the
                    // filter text, ignoring case. Any encoding failure leaves `compareRes` at -1,
                    // so only the plain match counts.
                    byte[] bytes = Encoding.GetEncoding("ISO-8859-8").GetBytes(c.Calendar.Name);
                    string encodedName = Encoding.UTF8.GetString(bytes);
                    compareRes = encodedName.IndexOf(fileterText, StringComparison.InvariantCultureIgnoreCase);
                }
                catch { }

                if (compareRes < 0 && c.Calendar.Name.IndexOf(fileterText, StringComparison.InvariantCultureIgnoreCase) < 0) {
					continue;  
				}

                // With rooms unchecked, every non-person calendar is dropped; with persons
                // unchecked, person calendars are dropped.
                if (!(bool)this.roomsCb.Value && c.ResourceType != cz.valvivex.com.EBooking.ResourceType.User)
                {
                    continue;
                }

                if (!(bool)this.personsCb.Value && c.ResourceType == cz.valvivex.com.EBooking.ResourceType.User)
                {
                    continue;
                }
                if ((bool)this.OnlyActualCb.Value && c.IsDisabled)
                {
                    continue;
                }
                if ((bool)this.cbOnlyUsrActiveCals.Value && !parent.IsCalendarActive(c.Calendar))
                {
                    continue;
                }

                dataGridVar.Add(c);
            }

            // The search runs from the end and stops at the first id match. If no match is found,
            // the loop leaves `i` at -1, and the selection is cleared.
            if (selCal != null)
            {
                int i;
                for (i = dataGridVar.Count - 1; i > -1; i--)
                {
                    if (dataGridVar[i].Id == selCal.Id)
                    {
                        break;
                    }
                }

                selIndex = i;
            }

            // An index past the end is clamped to the last row. Example: `selIndex` 7 with 5 rows
            // gives 4. A value of 0 with an empty list is passed through, and -1 is never clamped.
            if (selIndex > 0 && selIndex >= dataGridVar.Count)
            {
                selIndex = dataGridVar.Count - 1;
            }

            dataGrid.SelectedIndex = selIndex;
            dataGrid.UpdateLayout();
        }



        private void modifyBt_Click(object sender, RoutedEventArgs e)
        {
            modifyItem();


        }

        /// <summary>
        /// Enters edit mode for the selected calendar; with no selection nothing happens.
        /// </summary>
        private void modifyItem()
        {
            if (dataGrid.SelectedItem != null)
            {
                this.modify = true;

                bool resourceTypePerson = true;
                CalendarActiveWrapper selectedCalendar = (CalendarActiveWrapper)dataGrid.SelectedItem;
                if (selectedCalendar != null)
                {
                    resourceTypePerson = selectedCalendar.ResourceType == cz.valvivex.com.EBooking.ResourceType.Room;
                }
                this.activeForm(true, resourceTypePerson);
            }
        }

        private void newBt_Click(object sender, RoutedEventArgs e)
        {
            newItem();
        }

        /// <summary>
        /// The form is activated before it is reset, so the new calendar starts with blank fields,
        /// marked active, owner type set to the room label and no SMS template.
        /// </summary>
        private void newItem()
        {
            activeForm(true, true);

            resetForm();
        }

        private void OnlyActualCb_ValueChanged(object sender, RoutedEventArgs e)
        {
            loadData();
            dataGrid.Focus();
        }

        /// <summary>
        /// Copies the selected calendar into the detail panel; with no selection the panel is
        /// reset. An SMS template id that is empty or missing from the loaded templates shows the
        /// shared empty entry.
        /// </summary>
        private void refreshDetailForm()
        {
            CalendarActiveWrapper cal = (CalendarActiveWrapper)dataGrid.SelectedItem;

            if (cal == null)
            {
                resetForm();
                return;
            }

            this.isActiveCb.Value = cal.Active;
            this.calendarNameTb.Value = cal.Name;
            this.calendarShortNameTb.Value = cal.ShortName;
            this.calendarAbbrevTb.Value = cal.Abbrev;
            this.calendarContactPhoneTb.Value = cal.ContactPhone;

            if (cal.SmsTemplateId == null || cal.SmsTemplateId == Guid.Empty)
            {
                this.smsTemplateModel.SelectedTemplate = this.getFakeEmptySmsTemplate();
            }
            else
            {
                SMSTemplate selectedSmsTemplate = this.smsTemplateModel.Templates == null ? null : this.smsTemplateModel.Templates.Where(x => x.Id == cal.SmsTemplateId).FirstOrDefault();
                if (selectedSmsTemplate != null)
                {
                    this.smsTemplateModel.SelectedTemplate = selectedSmsTemplate;
                }
                else
                {
                    this.smsTemplateModel.SelectedTemplate = this.getFakeEmptySmsTemplate();
                }
            }
            

            // The owner type is shown as one of two fixed labels. save maps the label back,
            // treating "Pracoviště" as room and anything else as person. Owner fields are hidden
            // for rooms.
            this.ownerTypeLB.Value = cal.ResourceType == cz.valvivex.com.EBooking.ResourceType.Room ? "Pracoviště" : "Osoba";
            aisOwnerTb.Visibility = cal.ResourceType == cz.valvivex.com.EBooking.ResourceType.Room ? Visibility.Collapsed : Visibility.Visible;
            aisOwnerIdTb.Visibility = cal.ResourceType == cz.valvivex.com.EBooking.ResourceType.Room ? Visibility.Collapsed : Visibility.Visible;


            this.isEServicesActiveCb.Value = cal.EServicesActive;

            aisOwnerTb.Value = "";
            aisOwnerIdTb.Value = "";
            // The owner id is expected as two parts joined by '_', and the second part is read as
            // the numeric user id. Example: "12_4242" gives 4242. An id with no '_' or a
            // non-numeric second part makes this throw. If no loaded user has that id, both owner
            // fields stay blank.
            int ownerAisId = int.Parse(cal.OwnerAisId.Split('_')[1]);
            foreach (cz.valvivex.com.EBooking.User u in users)
            {
                if (u.AisId == ownerAisId)
                {
                    aisOwnerTb.Value = u.Name;
                    aisOwnerIdTb.Value = ownerAisId.ToString();
                    break;
                }
            }

            this.calendarIdTb.Value = cal.Id.ToString();
        }

        private void resetForm()
        {
            this.isActiveCb.Value = true;
            this.calendarNameTb.Value = "";
            this.calendarShortNameTb.Value = "";
            this.calendarAbbrevTb.Value = "";
            this.calendarContactPhoneTb.Value = "";
            this.smsTemplateModel.SelectedTemplate = this.getFakeEmptySmsTemplate();
            this.ownerTypeLB.Value = "Pracoviště";
            this.aisOwnerTb.Value = "";
            this.aisOwnerIdTb.Value = "";
            this.calendarIdTb.Value = "";
            this.isEServicesActiveCb.Value = false;
        }

        /// <summary>
        /// Builds the calendar to save from a copy of the selected one (modify) or a fresh calendar
        /// with a new id (new), then fills it from the form. Focus moves to the Save button first,
        /// so the field being edited loses focus before its value is read.
        /// </summary>
        private void save()
        {
            this.saveBt.Focus();

            CalendarActiveWrapper oldCalendar = null;
            CalendarActiveWrapper newCalendar = null;
            if (this.modify)
            {
                oldCalendar = (CalendarActiveWrapper)dataGrid.SelectedItem;
                newCalendar = new CalendarActiveWrapper(new cz.valvivex.com.EBooking.Calendar(oldCalendar.Calendar), this.parent);
            }
            else {
                newCalendar = new CalendarActiveWrapper(new cz.valvivex.com.EBooking.Calendar(), this.parent);
                newCalendar.Id = Guid.NewGuid();
                // New calendars get the owner id from the manager's `AisDbId` plus the fixed
                // suffix "_4242".
                newCalendar.OwnerAisId = dataManager.AisDbId.ToString() + "_4242";
            }

            newCalendar.Name = this.calendarNameTb.Value.ToString();
            newCalendar.ShortName = this.calendarShortNameTb.Value.ToString();
            newCalendar.Abbrev = this.calendarAbbrevTb.Value.ToString();
            newCalendar.ContactPhone = this.calendarContactPhoneTb.Value.ToString();
            // The empty template entry (Guid.Empty) is stored as no template (null).
            if (this.smsTemplateModel.SelectedTemplate.Id == Guid.Empty)
            {
                newCalendar.SmsTemplateId = null;
            }
            else
            {
                newCalendar.SmsTemplateId = this.smsTemplateModel.SelectedTemplate.Id;
            }
            
            newCalendar.ResourceType = this.ownerTypeLB.Value.ToString() == "Pracoviště" ? cz.valvivex.com.EBooking.ResourceType.Room : cz.valvivex.com.EBooking.ResourceType.User;

            // The active flag is read before any write, so `oldActive` holds the current state.
            // Active is written only after SetCalendar succeeds, and apart from the change record
            // compared below.
            bool oldActive = newCalendar.Active;
            bool newActive = (bool)this.isActiveCb.Value;


            newCalendar.EServicesActive = (bool)this.isEServicesActiveCb.Value;

            // When modifying, if the change record is empty and the active flag is unchanged,
            // nothing is saved and the form just returns to browse mode.
            if (this.modify && (newCalendar.CrearteChangeRec(oldCalendar) == "" && oldActive == newActive))
            {
                dataGrid.Focus();
                return;
            }

            // RevokeCalendars runs before the write, and loadData afterwards reads
            // `dataManager.Calendars`.
            dataManager.RevokeCalendars();

            try
            {
                // SetCalendar is skipped when only the active flag changed; new calendars are
                // always written.
                if (!this.modify || newCalendar.CrearteChangeRec(oldCalendar) != "")
                {
                    dataManager.SetCalendar(newCalendar.Calendar, oldCalendar != null ? oldCalendar.Calendar : null);
                }

                newCalendar.Active = newActive;
            }
            catch (FaultException<ExceptionDetail> exce)
            {
                string msg = string.Empty;
                if (exce.Detail != null)
                {
                    msg = exce.Detail.Message;
                }
                else 
                {
                    msg = "Chyba při ukládání požadavku.";
                }

                this._ShowAsMessageBox("Chyba", msg, new CxButton[] { CxButton.OK }, CxMessageIcons.Error, ParkingMode.TitleUpdating);

                return;
            }
            modified = true;

            // Reloading with the saved calendar reselects it by id, and focusing the grid ends
            // edit mode.
            loadData(newCalendar.Calendar);
            dataGrid.Focus();

        }

        private void saveBt_Click(object sender, RoutedEventArgs e)
        {
            this.save();
        }

        /// <summary>
        /// At least one of persons/rooms must stay checked: clearing the last one switches the
        /// other back on instead of reloading an empty list. The same rule is in
        /// roomsCb_ValueChanged.
        /// </summary>
        private void personsCb_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (((bool)this.roomsCb.Value) == false && ((bool)this.personsCb.Value) == false) {
                this.roomsCb.Value = true;
            } else {
                loadData();
                dataGrid.Focus();
            }
        }
        private void roomsCb_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (((bool)this.roomsCb.Value) == false && ((bool)this.personsCb.Value) == false) {
                this.personsCb.Value = true;
            } else {
                loadData();
                dataGrid.Focus();
            }
        }

        private void setDataGridBackground(Brush color)
        {
            dataGrid.Background = color;
            dataGrid.RowBackground = color;

        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e) {
        }

        /// <summary>
        /// `mode` true enables the detail fields and Save and locks the filters, list buttons and
        /// New/Modify; false does the opposite. Escape is mapped to the top close button in browse
        /// mode and to the bottom one in edit mode. `isRoomCal` true hides the owner fields.
        /// </summary>
        private void activeForm(bool mode, bool isRoomCal)
        {
            formIsActive = mode;

            calendarsFilterTb.IsEnabled = !mode;
            calendarsFilterClearBt.IsEnabled = !mode;
            calendarNameTb.IsEnabled = mode;
            calendarShortNameTb.IsEnabled = mode;
            calendarAbbrevTb.IsEnabled = mode;
            calendarContactPhoneTb.IsEnabled = mode;
            smsTemplateLbl.IsEnabled = mode;
            smsTemplateCombo.IsEnabled = mode;
            isActiveCb.IsEnabled = mode;
            isEServicesActiveCb.IsEnabled = mode;
            personsCb.IsEnabled = !mode;
            roomsCb.IsEnabled = !mode;
            OnlyActualCb.IsEnabled = !mode;
            cbOnlyUsrActiveCals.IsEnabled = !mode;

            this.Xbutton.IsCancel = !mode;
            this.closeBt.IsCancel = mode;
            this.saveBt.Visibility = mode ? Visibility.Visible : Visibility.Collapsed;
            this.aisOwnerTb.Visibility = isRoomCal ? Visibility.Collapsed : Visibility.Visible;
            this.aisOwnerIdTb.Visibility = isRoomCal ? Visibility.Collapsed : Visibility.Visible;
            newBt.IsEnabled = !mode;
            modifyBt.IsEnabled = !mode;

            // New stays enabled in browse mode only for users in the calendar management role.
            bool permission = this.permissionManger.IsLoggedUserInRole(PermissionRole.DefineCalendarContributor, null, null, Guid.Empty).Successful;

            if (!mode) 
            {
                this.newBt.IsEnabled = permission;
            }

            // Users without the role can still enter edit mode, but only the active checkbox is
            // editable.
            if (!permission && mode) 
            {

                calendarsFilterTb.IsEnabled = false;
                calendarsFilterClearBt.IsEnabled = false;
                calendarNameTb.IsEnabled = false;
                calendarShortNameTb.IsEnabled = false;
                calendarAbbrevTb.IsEnabled = false;
                calendarContactPhoneTb.IsEnabled = false;
                smsTemplateLbl.IsEnabled = false;
                smsTemplateCombo.IsEnabled = false;
                isActiveCb.IsEnabled = true;
                isEServicesActiveCb.IsEnabled = false;
                personsCb.IsEnabled = false;
                roomsCb.IsEnabled = false;
                OnlyActualCb.IsEnabled = false;
                cbOnlyUsrActiveCals.IsEnabled = false;

                isActiveCb.Focus();

                return;
            }

            // The logged user's own calendar is forced active and locked unless
            // DeactivateLoggedUserCalendar allows it. A requested calendar is set inactive but
            // left editable. Neither rule applies to a new item with no selection.
            if (mode) 
            {
                if (this.dataGrid.SelectedItem != null) 
                {
                    CalendarActiveWrapper c = (CalendarActiveWrapper)this.dataGrid.SelectedItem;
                    if (parent.IsLoggedUserCalendar(c.Calendar) && !this.DeactivateLoggedUserCalendar) 
                    {
                        isActiveCb.Value = true;
                        isActiveCb.IsEnabled = false;
                    } 
                    else if (parent.IsRequestedCalendar(c.Calendar)) 
                    {
                        isActiveCb.Value = false;
                        isActiveCb.IsEnabled = true;
                    }
                }
                calendarNameTb.Focus();

            }
        }

        /// <summary>
        /// Both this and permissionManger return the same parent object, typed as the data and the
        /// permission interface respectively.
        /// </summary>
        private ICalendarsManagement dataManager {
            get {
                return this.parent.CalendarsManagementDataManager;
            }
        }

        private IClientPermissionManager permissionManger {
            get {
                return this.parent.CalendarsManagementDataManager;
            }
        }

        private const int CALENDARS_FILTER_THROTTLE_TIMEOUT = 300;

        private System.Windows.Threading.DispatcherTimer calendarsFilterThrottleTimer = null;

        private ICalendarsManagementModelParent parent;

        private SmsTemplateModel smsTemplateModel;

        /// <summary>
        /// Each XML document gives one template: root attributes "id" and "name", and the text of
        /// its "template" child. The empty entry is appended last. Any parse failure is traced and
        /// discards all parsed templates, leaving only the empty entry. With null or no documents,
        /// no templates are assigned.
        /// </summary>
        private SmsTemplateModel createSmsTemplateModel(XmlDocument[] allSmsTemplates)
        {
            SmsTemplateModel result = new SmsTemplateModel();
            if (allSmsTemplates != null && allSmsTemplates.Length > 0)
            {
                SMSTemplate[] additionalTemplates = new SMSTemplate[] 
                { 
                      this.getFakeEmptySmsTemplate()
                };

                try
                {
                    SMSTemplate[] templates = allSmsTemplates.Select(x => new SMSTemplate
                    {
                        Id = Guid.Parse(x.DocumentElement.GetAttribute("id")),
                        Name = x.DocumentElement.GetAttribute("name"),
                        Content = x.SelectSingleNode("template").InnerText
                        
                    })
                    .Concat(additionalTemplates)
                    .ToArray();
                    result.Templates = templates;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("[{0}]|createSmsTemplateModel-Exception|{1}|{2}", string.Empty, DateTime.Now.ToString("o"), ex));
                }
                if (result.Templates == null || result.Templates.Length == 0)
                {
                    result.Templates = additionalTemplates;
                }
            }

            return result;
        }

        private SMSTemplate fakeEmptySmsTemplate = null;
        /// <summary>
        /// One shared instance is created lazily and reused, so the instance placed in the template
        /// list and the one later assigned as `SelectedTemplate` are the same object. This lets the
        /// combo box show it as selected.
        /// </summary>
        private SMSTemplate getFakeEmptySmsTemplate()
        {
            if (fakeEmptySmsTemplate == null)
            {
                fakeEmptySmsTemplate = new SMSTemplate
                {
                    Id = Guid.Empty,
                    Name = "- bez volby -",
                    Content = "null"
                };
            }

            return fakeEmptySmsTemplate;
        }
    }
}
