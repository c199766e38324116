/*
 * Code-behind for the embedded appointment form: it loads an IAppointmentEmbededModel from the
 * DataContext, fills the colour, calendar and duration lists from it, and sends the user's choices
 * back into the model. The duration list and its validator are limited by the nearest of three
 * bounds: the next appointment, the end of the working-hours time segment, and 23:59. Patient,
 * activity and category pickers open as pop-up windows at the position of their field and write
 * the picked item into the model. A loaded flag stays false until Load has started editing, so
 * value-changed and validation events raised during setup do not reach the model. Save, cancel,
 * add task, edit patient and open patient data are all delegated to the model.
 */
using CalendarCntl.Contract;
using CalendarCntlTypes;
using CxControls;
using CxLibrary;
using cz.valvivex.com.EBooking;
using EBooking.UserControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.PlatformServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Reactive.Linq;


namespace EBooking.FormsEmbeded
{
    public partial class AppointmentEmbededForm : UserControl, IAppointmentEmbededForm, ICategorySearchModelParent
    {
        /// <summary>
        /// Tracing switch named after the lower-cased class name; its default value "1" turns it on
        /// unless configuration overrides it, so every Trace.WriteLineIf below writes by default.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(AppointmentEmbededForm).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(AppointmentEmbededForm).ToString(), "1");

        /// <summary>
        /// Set to true in Load only after StartEdit, and never reset; handlers that check it ignore
        /// events fired while the form is first being filled.
        /// </summary>
        private bool loaded = false;

        /// <summary>
        /// Model whose DurationChanged event currently updates this form.
        /// </summary>
        private IAppointmentEmbededModel durationModel = null;
        

        /// <summary>
        /// Created once in the constructor and attached to durationTb; SetDurationValidator later
        /// rewrites its limits, and its validationCompleted event feeds the chosen duration back to
        /// the model.
        /// </summary>
        CxControls.IoValidator_AppDuration validatorForDuration = null;

        public AppointmentEmbededForm()
        {
            InitializeComponent();
            // Load is queued on the dispatcher at DataBind priority rather than run inside the
            // change notification, so it runs after the current change has finished; a DataContext
            // that is not an IAppointmentEmbededModel is ignored.
            this.DataContextChanged+=(object sender, DependencyPropertyChangedEventArgs e) =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                {
                    var model = this.DataContext as IAppointmentEmbededModel;
                    if (model != null)
                    {
                        Load(model);
                    }
                }));
            };

            // The handler above is still attached in the designer, but validators are not created
            // there.
            if (DesignerProperties.GetIsInDesignMode( this))
                return;


            if (validatorForDuration == null)
            {
                validatorForDuration = new IoValidator_AppDuration();
                validatorForDuration.validationCompleted += validatorForDuration_validationCompleted;
                durationTb.Validator = validatorForDuration;
            }
            // The patient name is required, so validating an empty patientTb reports an error,
            // which saveButton_Click relies on.
            var vName = new IoValidator_Name();
            vName.IsRequired = true;
            patientTb.IsRequired = true;
            patientTb.Validator = vName;
        }
        #region IAppointmentEmbededForm Members
        /// <summary>
        /// Returns the model's categories with appointment colours filled from the model's brush
        /// table, or an empty array when there is no model.
        /// </summary>
        public Category[] GetCategories()
        {
            var array = new Category[0];
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model == null)
                return array;
            array = model.GetCategories().ToArray();

            int i;
            var brushesFor = model.GetAppBrushesDefs();
            foreach (Category cat in array)
            {
                i = cat.Id;
                // Ids of 100 and above share the brush row of id minus 100, e.g. id 103 uses row
                // 3. Ids outside the table's rows keep the colours they already had.
                if (i >= 100)
                    i = i - 100;
                if (i >= 0 && i < brushesFor.GetLength(0))
                {
                    // Brush table columns are read as 0 background, 1 frame, 2 text.
                    cat.AppointmentBackgroundColor = brushesFor[i, 0];
                    cat.AppointmentFrameColor = brushesFor[i, 1];
                    cat.AppointmentTextColor = brushesFor[i, 2];
                }
            }
            return array;
        }
        /// <summary>
        /// Poslat IDataSegment, vytazit velikost non-working hours a v Duration nastavit max velikost MaxLength podle 
        /// dasnich mezi okrajema non-working hours
        /// <param name="begintime">datum begintime</param>
        /// </summary>
        public void SetDurationValidator(TimeSpan begintime, TimeSpan endtime)
        {
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model != null)
            {
                // Minutes from begintime to 23:59, e.g. begin 09:30 (570 min) gives 1439 - 570 =
                // 869.
                int maxDurationToMidnight = (int)(TimeSpan.FromMinutes(1439) - begintime).TotalMinutes;
                validatorForDuration.MaxDurationToMidnight = maxDurationToMidnight;
                // 9999 marks "no following appointment found"; the check at the end uses it to
                // fall back to the midnight limit.
                validatorForDuration.MaxDurationToOverlap = 9999;

                // Pokud je timesegment, pak maximalni duration je do konce timesegmentu
                IDateSegment viewData = model.GetViewDataSegment();
                // Without a view segment or a visual appointment only the midnight and 9999 limits
                // are set, and the duration list is not rebuilt.
                if (viewData != null && model.VisualApp != null)
                {
                    int lenToEnd = 0;

                    ITimeSegment timesegment = null;
                    // Only a time segment containing both begintime and endtime counts; if none
                    // does, lenToEnd stays 0, and 0 means no working-hours limit is applied below.
                    IEnumerable<ITimeSegment> iuendds = viewData.ITimeSegments.Where(x => x.BeginTime <= begintime && x.EndTime >= endtime);
                    if (iuendds.Count() > 0)
                    {
                        timesegment = iuendds.First();
                    }
                    if (timesegment != null)
                    {
                        lenToEnd = (int)(timesegment.EndTime - begintime).TotalMinutes;
                    }
                    validatorForDuration.MaxDurationToEndOfWorkingHours = lenToEnd;

                    // Candidates are other non-free appointments that start at or after begintime
                    // or are already running at begintime; the earliest start is the one that
                    // limits the duration.
                    var uividents = viewData.IAppointments
                        .Where(x => x.Id != model.VisualApp.Id
                                    && !x.FreeAppointment
                                    && ((x.BeginTime >= begintime) || (x.BeginTime < begintime && x.EndTime > begintime)))
                        .OrderBy(x => x.BeginTime);
                    IAppointment nextapp = null;
                    if (uividents != null && uividents.Count() > 0)
                    {
                        nextapp = uividents.First();
                    }
                    if (nextapp != null)
                    {
                        int l = (int)(nextapp.BeginTime - begintime).TotalMinutes;
                        // An appointment already running at begintime gives a negative gap, which
                        // is clamped to 0.
                        if (l < 0)
                            l = 0;
                        durationTb.Help = "Délka trvání objednávky v minutách.\n" +
                                            string.Format("Maximální doba trvání (do další objednávky) je {0} min.", l);
                        validatorForDuration.MaxDurationToOverlap = l;
                    }
                    // Worked example: begin 09:30, next appointment 10:15 gives 45; a segment
                    // ending 12:00 gives 150; the result is 45. With no next appointment the base
                    // is the 869 minutes to midnight, and the working-hours limit (if above 0)
                    // replaces it when smaller.
                    int maxint = (validatorForDuration.MaxDurationToOverlap == 9999) ? validatorForDuration.MaxDurationToMidnight : validatorForDuration.MaxDurationToOverlap;
                    if (validatorForDuration.MaxDurationToEndOfWorkingHours > 0
                        && validatorForDuration.MaxDurationToEndOfWorkingHours < maxint)
                    {
                        maxint = validatorForDuration.MaxDurationToEndOfWorkingHours;
                    }

                    setListboxItems(maxint);
                } 
            }
        }
        #endregion IAppointmentEmbededForm Members
        #region CxControls members

        /// <summary>
        /// When activities are shown by category, picking a colour narrows the activity to those of
        /// that colour, keeping the current one if its label still matches. The model's appointment
        /// colour is always updated from the selected face item.
        /// </summary>
        private void activityColorLb_ValueChanged(object sender, RoutedEventArgs e)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]+activityColorLb_ValueChanged|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model == null)
                return;
            if (!loaded)
                return;



            if (model.ShowActivityByCategory)
            {

                // With the no-patient box checked, only activities flagged IsNoPatEvent are
                // offered.
                bool isEventAppointment = noPatientCb.Value != null && (bool)noPatientCb.Value;

                // get aktivity jednoho context kategorie (ordinace..) jednoho typu, ale ruznych barev
                var acts = model.GetCurrentContextActivities().SelectMany(kv => kv.Value.Where(a => !isEventAppointment || a.IsNoPatEvent)).ToList();

                var activities = new List<Activity>();
                object so = ((CxListBox)e.Source).Value;
                int colorid;
                foreach (var act in acts)
                {
                    colorid = 0;
                    // The colour name minus its first four characters is parsed as an index into
                    // model.Faces; if parsing fails, colorid stays 0 and the first face is used.
                    var coloriss = act.Color.ToString().Remove(0, 4);
                    if (!int.TryParse(coloriss, out colorid))
                    {
                        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]activityColorLb_ValueChanged - nevyparsoval sa face|{1}|{2}",ssIntf.DisplayName,  DateTime.Now.ToString("o"), coloriss));
                    }
                    if (model.Faces[colorid] == so)
                    {
                        activities.Add(act);
                    }
                }

                bool found = false;
                foreach (var item in activities)
                {
                    string actlabel = activityTB.Value == null ? "" : activityTB.Value.ToString();
                    if (item.Label == actlabel)
                    {
                        found = true;
                        model.SelectedActivityType = item;
                        break;
                    }
                }
                // If the typed activity has no match among this colour's activities, the first
                // matching activity is taken, or the activity is cleared when there is none.
                if (!found)
                {
                    //fix activityType

                    if (activities.Count != 0)
                    {
                        activityTB.Value = activities[0].Label;
                        model.SelectedActivityType = activities[0];
                    }
                    else
                    {
                        activityTB.Value = null;
                        model.SelectedActivityType = null;
                    }
                }
            }
            // Runs even when activities are not filtered by category, so the model always follows
            // the list's selection.
            model.SelectedAppointmentColor = (AppointmentFace)((AppoimtmentFaceItem)activityColorLb.Value).Id;
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]-activityColorLb_ValueChanged|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), activityColorLb.Value));
        }

        /// <summary>
        /// Opens the activity search as a pop-up below the activity field, filtered by the selected
        /// colour's id, no-patient mode, calendar filter and the model's display options; a picked
        /// activity sets both the text and the model.
        /// </summary>
        private void activityTB_IoShowPicker(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model == null)
                return;

            AppoimtmentFaceItem faceItem = (AppoimtmentFaceItem)activityColorLb.Value;
            int? categoryId = null;
            if (faceItem != null)
            {
                categoryId = faceItem.Id;
            }
            bool isEventAppointment = privateCb.Value != null && (bool)privateCb.Value;
            // Private reading mode applies only while the private checkbox is both visible and
            // checked.
            bool reading = privateCb.Visibility == Visibility.Visible & isEventAppointment;
            bool isUNP = noPatientCb.Value != null && (bool)noPatientCb.Value;
            var cps = new ActivityTypesSearch(model, isUNP, model.ShowActivityByCategory, categoryId, model.CalendarFilter, reading, model.DisplayOnlySelActionWH, false);
            var pnt = activityTB.PointToScreen(new Point(0, 0));
            var value = activityTB._ShowAsEmptyWnd(cps, pnt, animationMode:AnimationMode.allSlow, animationTime:model.AnimationTime);
            if (value != null)
            {
                var ni = (Activity)value;

                activityTB.Value = ni.Label;
                model.SelectedActivityType = ni;
                // Re-syncs the colour list with the face the model derived from the new activity;
                // this raises activityColorLb_ValueChanged, which then finds the same activity by
                // label.
                activityColorLb.Value = model.SelectedAppointmentFaceItem;
            }
            e.Handled = true;
        }

        private void activityTB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F9 opens the patient's records and is swallowed even when no patient is selected.
            if (e.Key == Key.F9)
            {
                var model = this.DataContext as IAppointmentEmbededModel;
                if (model != null && model.SelectedPatient != null)
                {
                    model.EnqueueG2OpenPatientDataRequest(model.SelectedPatient.PatientAisId);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.System && e.SystemKey == Key.F10)
            {
                var model = this.DataContext as IAppointmentEmbededModel;
                if (model != null && model.SelectedPatient != null && !String.IsNullOrWhiteSpace(model.SelectedPatient.PatientAisId))
                {
                    model.EnqueueG2OpenPatientPersonalDataRequest(model.SelectedPatient.PatientAisId);
                }
                e.Handled = true;
            }
        }

        private void addTaskButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the concrete model type, so a DataContext that only implements the interface
            // makes this button do nothing.
            var model = this.DataContext as AppointmentEmbededModel;
            if (model != null)
            {
                model.addTask();
            }
        }

        /// <summary>
        /// Category search runs only when the model enables SearchInCtlCategory; the form itself is
        /// passed to it as its parent.
        /// </summary>
        void Category_IoShowPicker(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model == null)
                return;

            if (!model.SearchInCtlCategory)
                return;

            bool isUNP = noPatientCb.Value != null && (bool)noPatientCb.Value;
            var cps = new UserControls.CategorySearch(this, isUNP);
            var pnt = activityColorLb.PointToScreen(new Point(0, 0));
            var value = activityColorLb._ShowAsEmptyWnd(cps, pnt, animationMode: AnimationMode.allSlow, animationTime: model.AnimationTime);
            if (value != null)
            {

                var ni = (Category)value;
                AppoimtmentFaceItem selectedFaceItem = null;

                // The picked category is matched to a face by label; with duplicate labels the
                // last face wins, and with no match the selection is left unchanged.
                selectedFaceItem = model.Faces.LastOrDefault(i => i.Text == ni.Label);

                if (selectedFaceItem != null)
                {
                    activityColorLb.Value = selectedFaceItem;
                }
            }
            e.Handled = true;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model != null)
                model.Cancel();
        }

        private void durationTb_IoShowPicker(object sender, RoutedEventArgs e)
        {
        }

        private void durationTb_LostFocus(object sender, RoutedEventArgs e)
        {
            // Re-checks the typed duration when the field loses focus, so a value typed by hand is
            // validated, not only one picked from the list.
            durationTb.ForceOnFlyTextCheck();
        }

        private void editPatientButton_Click(object sender, RoutedEventArgs e)
        {
            // Shared by both the edit and the exit patient buttons; like addTask it needs the
            // concrete model type.
            var model = this.DataContext as AppointmentEmbededModel;
            if (model != null)
            {
                model.EditUnknownPatientClick();
            }
        }

        /// <summary>
        /// Order matters: the face list is filled first, the form registers itself with the model
        /// and listens for duration changes, the calendar list is built, and editing starts. Only
        /// then is loaded set, so events fired by these steps are ignored. SetDurationValidator
        /// runs last, with loaded already true.
        /// </summary>
        private void Load(IAppointmentEmbededModel model)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]+Load|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), model));

            SetIOEnumCategoriesFromModel(model);
            // nastaveni formulare v modelu abychom mohli listen na updateDuration
            model.AppointmentForm = this;
            if (durationModel != null)
                durationModel.DurationChanged -= model_DurationChanged;
            durationModel = model;
            model.DurationChanged += model_DurationChanged;
            durationTb.Value = model.Duration;
            // The items carry the calendar names: calendarFilter.Value is bound two-way to the
            // model's CalendarFilterName, whose setter finds the calendar by name.
            var cals = model.GetSelCalendars().Select(item => new IoEnumItem(item.Name, item.Name)).ToList();
            
            calendarFilter.Enum = new IoEnumList(cals);
            // The selected calendar is shown by that binding; validating after filling the list
            // only re-checks the shown name.
            calendarFilter.Validate();

            

            model.StartEdit();

            loaded = true;

            // A new appointment puts focus on the patient field in new-patient mode, otherwise on
            // the activity field.
            if (model.Command == AppointmentUICommand.New)
            {
                if (this.newPatientCb != null && this.newPatientCb.Value is bool &&
                        (bool)this.newPatientCb.Value && this.newPatientCb.IsVisible)
                {
                    patientTb.Focus();
                }
                else
                {
                    activityTB.Focus();
                }
            }

            model.SetDurationValidator();
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]-Load|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), model));
        }

        private void model_DurationChanged(int duration)
        {
            this.durationTb.Value = duration;
        }

        /// <summary>
        /// Nastavuje nebo rusi picker pro pacienta.
        /// </summary>
        private void newPatientCb_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            setNewPatient();
        }

        /// <summary>
        /// Nastavuje nebo rusi picker pro pacienta.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void newPatientCb_ValueChanged(object sender, RoutedEventArgs e)
        {
            setNewPatient();
        }

        /// <summary>
        /// Pokud nepacient probehl tak lze menit activity
        /// </summary>
        private void noPatientCb_ValueChanged(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model != null)
            {
                bool ispat = noPatientCb.Value != null
                            && (bool)noPatientCb.Value;
                //handle faces
                prepFacesCollection(!ispat, model);
            }
        }
        void patientTb_IoShowPicker(object sender, RoutedEventArgs e)
        {
            showPatientPicker();
            e.Handled = true;
        }

        void patientTb_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            ((CxTextBox)sender).Focus();
        }

        void patientTb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Down always opens the patient picker; in new-patient mode showPatientPicker returns
            // at once.
            if (e.Key == Key.Down)
            {
                showPatientPicker();
                e.Handled = true;
                return;
            }

            // When not entering a new patient by hand, Escape, Enter, Tab and F9 pass through, and
            // any other key opens the picker and is swallowed, so the name can only come from the
            // picker.
            if (!(newPatientCb.Value != null && (bool)newPatientCb.Value))
            {
                if (e.Key == Key.Escape || e.Key == Key.Return || e.Key == Key.Tab || e.Key == Key.F9)
                {
                    e.Handled = false;
                    return;
                }
                else
                {
                    showPatientPicker();
                    e.Handled = true;
                }
            }
        }

        private void patientTb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press on the patient field opens the picker, except in new-patient mode.
            showPatientPicker();
        }

        /// <summary>
        /// Nastavit activityColorLb podle isUNP
        /// </summary>
        /// <param name="appFaces"></param>
        /// <param name="model"></param>
        private void prepFacesCollection(bool appFaces, IAppointmentEmbededModel model)
        {
            // Reloading faces before Load would overwrite the selection Load sets up.
            if (!loaded)
                return;
            model.ReloadFaces(appFaces);
            SetIOEnumCategoriesFromModel(model);
        }

        private void privateCb_ValueChanged(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model != null)
            {
                // Reads the no-patient checkbox, not the private one, to choose which faces to
                // load.
                bool ispat = noPatientCb.Value != null
                            && (bool)noPatientCb.Value;
                //handle faces
                prepFacesCollection(!ispat, model);
            }
        }

        #endregion
        #region View Events

        private void OpenPatient_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model != null && model.SelectedPatient != null && !String.IsNullOrWhiteSpace(model.SelectedPatient.PatientAisId))
            {
                model.EnqueueG2OpenPatientDataRequest(model.SelectedPatient.PatientAisId);
            }
        }

        private void OpenPatientPersonalData_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model != null && model.SelectedPatient != null && !String.IsNullOrWhiteSpace(model.SelectedPatient.PatientAisId))
            {
                model.EnqueueG2OpenPatientPersonalDataRequest(model.SelectedPatient.PatientAisId);
            }
        }

        /// <summary>
        /// Checks run in order, each stopping at the first gap: a patient unless no-patient is
        /// checked, an activity when it is, then a calendar. Validate marks the empty field instead
        /// of saving.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            bool ispat = noPatientCb.Value != null
                            && (bool)noPatientCb.Value;
            // kontola jestli je zadana aktivita?
            if (!ispat && patientTb.Text == "")
            {
                patientTb.Validate();
                return;
            }
            if (ispat && activityTB.Text == "")
            {
                activityTB.Validate();
                return;
            }
            if (calendarFilter.Text == "")
            {
                calendarFilter.Validate();
                return;
            }
            // Moving focus first makes the field being edited lose focus; for the duration this
            // runs durationTb_LostFocus and its check before the model saves.
            this.saveButton.Focus();
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model != null)
            {
                model.Save();
            }
        }


        // zajisti zaplneni ctrl activityColorLb prostrednictvim IoEnumList, ze zvalidovaneho seznamu AppoimtmentFaceItem v predanem modelu
        void SetIOEnumCategoriesFromModel(IAppointmentEmbededModel model)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]+SetIOEnumCategoriesFromModel|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join<object>(",", model.Faces)));

            // One presenter draws the list and one per item draws each face's entry.
            activityColorLb.Presenter = new AppointmentFacePresenter();

            var enums = new IoEnumList();
            foreach (var item in model.Faces)
            {
                AppointmentFacePresenter presenter = new AppointmentFacePresenter(item);                
                enums.Add(new IoEnumItem(item, item.Text, presenter));
            }

            activityColorLb.Enum = enums;
            // A selected face whose text is "Default" counts as no choice, and the first face is
            // shown instead.
            if(model.SelectedAppointmentFaceItem.ToString() != "Default")
            {
                activityColorLb.Value = model.SelectedAppointmentFaceItem;
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SetIOEnumCategoriesFromModel|{1}|activityColorLb.Value = {2}|", ssIntf.DisplayName, DateTime.Now.ToString("o"), model.SelectedAppointmentFaceItem));
            }
            else
            {
                activityColorLb.Value = model.Faces[0];
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|SetIOEnumCategoriesFromModel|{1}|activityColorLb.Value = {2}|", ssIntf.DisplayName, DateTime.Now.ToString("o"), model.SelectedAppointmentFaceItem));
            }

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]-SetIOEnumCategoriesFromModel|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        /// <summary>
        /// Builds the duration choices up to the limit: every 5 minutes up to 60, then every 15,
        /// plus the limit itself. For example, 97 gives 5…60, 75, 90, 97. A limit below 5 gives an
        /// empty list.
        /// </summary>
        private void setListboxItems(int maxListboxDuration)
        {
            var enums = new IoEnumList();
            for (int i = 5; i <= maxListboxDuration; i++)
            {
                // 2015-10-12 - osetrit graficky odesilani validace pro duration o takove hodnote, aby se neposlala noncontinous sada slotu
                //              = podle toho, jestli se vic kratkych slotu nebo dlouhych
                if (i % 5 != 0 && i != maxListboxDuration)
                {
                    continue;
                }
                if (i <= 60)
                {

                    enums.Add(new IoEnumItem(i, string.Format("{0} minut", i)));

                }
                else if (i % 15 == 0)
                {
                    enums.Add(new IoEnumItem(i, string.Format("{0} minut", i)));
                }
                else if (i == maxListboxDuration)
                {
                    enums.Add(new IoEnumItem(i, string.Format("{0} minut", i)));
                }

            }
            // The new list is checked again at once, so a current duration above the new limit is
            // re-validated.
            durationTb.Enum = enums;
            // 17.4.2017 - je potreba vypadnout v ramci GetValidation i GetValidationFromImage => trigger na zmenu Context.PrepareDrawAppointmentRule po eventu ValidationCompleted
            durationTb.ForceOnFlyTextCheck();

        }

        /// <summary>
        /// Nastavuje nebo rusi picker pro pacienta
        /// </summary>
        private void setNewPatient()
        {
            // Does nothing until a model is bound, which is why newPatientCb_Loaded can call it
            // early.
            if (this.DataContext is IAppointmentEmbededModel == false)
                return;
            if (newPatientCb.Value != null && (bool)newPatientCb.Value)
            {
                // nastavime uzivatelem zadane jmeno pacienta, uzivatel ho doplni svym zpusobem
                patientTb.Picker = null;
                patientTb.Focus();
            }
            else
            {
                // okno pickeru pro nepacienta nebo pacienta pro xJson, otevri se az na Down
                patientTb.Picker = new IoPicker_Enum();
            }
            // Focus and validation run in both modes, so the required-name error shows at once
            // when the field is empty.
            patientTb.Focus();
            patientTb.Validate();
        }

        /// <summary>
        /// show co picker ukaze okno pro vyber pacienta v xjsonu a nastavi vybraneho pacienta do modelu, pripadne necha nulovat.
        /// </summary>
        private void showPatientPicker()
        {
            // Hand-entered new patients are never replaced by a picked one.
            if (newPatientCb.Value != null && (bool)newPatientCb.Value)
                return;

            var model = this.DataContext as IAppointmentEmbededModel;
            if (model != null)
            {
                // The search model is bound to the control's dispatcher before the window opens
                // and is disposed once the window returns, whether or not a patient was picked.
                var psm = new PatientSearchModel(model.PatientSearch, model.PresenceConfig, false);
                var cps = new EBooking.UserControls.PatientSearch(psm);
                psm.Init(cps.Dispatcher);
                var pnt = patientTb.PointToScreen(new Point(0, 0));
                // The window closes on a click outside it and slides in over 200 ms; its return
                // value is the picked item, or null.
                var value = patientTb._ShowAsEmptyWnd(cps, pnt, QuitMode.ClickOut, AnimationMode.allSlow, 200);
                psm.Dispose();
                if (value != null && value is AbstractPatient)
                {
                    AbstractPatient ni = (AbstractPatient)value;
                    if (ni != null)
                    {
                        // The model stores the picked patient's PatientReal, not the search entry;
                        // focus then moves on to the activity.
                        model.SelectedPatient = ni.PatientReal;
                        patientTb.Validate();
                        activityTB.Focus();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the validator's final duration into both the list and the model; ignored until
        /// Load has finished starting the edit.
        /// </summary>
        private void validatorForDuration_validationCompleted(object sender, EventArgs e)
        {
            if (!loaded)
                return;
            var val = ((IoValidator_AppDuration)sender).ValidatorValue;
            durationTb.Value = val;
            var model = this.DataContext as IAppointmentEmbededModel;
            if (model != null)
            {
                model.Duration = val; // 21.9.2015 duration vypada, ze je nastaven °v modelu v UserOptionCallback_Validation
            }

        }
        #endregion View Events
    }//class
}//namespace
