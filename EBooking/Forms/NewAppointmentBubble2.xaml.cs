/*
 * Books a new appointment from a small pop-up: the user picks a colour face, an activity and a
 * duration, and every choice is written straight into the shared AppointmentCli instance that the
 * parent model also holds. The constructor builds the face list and loads the context activities.
 * It then computes the duration limits from the appointment's start, the working-hours segment it
 * falls in, the next appointment and midnight, and fills the duration list from them. The colour,
 * activity and duration handlers keep app's Color, Activity, Duration and EndTime in step. After
 * each change validateIsSaved compares app with the loaded activities and draws the star as filled
 * when a matching activity already exists. The star button stores the current combination through
 * the parent and reloads the activities so the star reflects it.
 */
using CalendarCntl.Contract;
using CalendarCntlTypes;
using CxControls;
using EBooking.EmbededFormsModels;
using EBooking.UserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using cz.valvivex.com.EBooking;

namespace EBooking.Forms
{
  /// <summary>
  /// Interaction logic for NewAppointmentBubble2.xaml
  /// </summary>
  public partial class NewAppointmentBubble2 : UserControl, IActivityTypesSearchModelParent, ICategorySearchModelParent
  {
    /// <summary>
    /// Save, edit and new-patient buttons exposed for the hosting window to place; the underscore
    /// in each caption marks its access key.
    /// </summary>
    public CxButton[] Buttons;
    public string Label;

    /// <summary>
    /// Activities of the current context, grouped by context type; refreshed only by LoadActivities
    /// and used by the duplicate and saved-state checks.
    /// </summary>
    Dictionary<ActivityContextType, Activity[]> activitiesList;
    int animationTime;
    AppointmentCli app;
    CalendarBrushes calBrushes;
    AppointmentUICommand cmd;
    /// <summary>
    /// Indexed by the integer value of AppointmentFace, so faces[(int)app.Color] is the item for
    /// the appointment's colour.
    /// </summary>
    AppoimtmentFaceItem[] faces;
    INewAppointmentBubble2ModelParent parent;
    IVisualAppointmentStub visualApp;
    IEnumerable<IDateSegment> visualDateSegments;

    #region constructor

    public NewAppointmentBubble2(CalendarBrushes calBrushes,
                                 AppointmentUICommand cmd,
                                 NewAppointmentBubble2Model model,
                                 int animationTime,
                                 IEnumerable<IDateSegment> visualDateSegments,
                                 IVisualAppointmentStub visualApp)
    {
      // app is still null until it is assigned below, so text events raised while the markup loads
      // are ignored by activityTB_TextChanged.
      InitializeComponent();

      DataContext = model;
      model.Init(Dispatcher);
      if (!model.ShowPatientActivityCount)
      {
        activityCounter.Visibility = Visibility.Collapsed;
      }
      
      // The notification checkbox is shown only when the feature is enabled and the appointment's
      // calendar is in the model's ClickDoc calendar list.
      if (!model.ShowAppNotifyByClickDoc || !model.ClickDocCalendars.Contains(model.App.CalendarId))
        appNotifyByClickDoc.Visibility = Visibility.Hidden;
      model.patientAppsCounterByActivityModel.PropertyChanged += (a, b) =>
      {
        if (b.PropertyName == "ActCountLabel" && model.ShowPatientActivityCount)
        {
          // PropertyChanged may be raised off the UI thread, so the label update is queued on the
          // dispatcher.
          Dispatcher.BeginInvoke(new Action(() =>
          {
            activityCounter.label.Content = model.patientAppsCounterByActivityModel.ActCountLabel;
            activityCounter.labelTooltip.Content = model.patientAppsCounterByActivityModel.ActCountLabelToolTip;
          }));
        }
      };

      parent = model.Parent;
      app = model.App;
      this.animationTime = animationTime;
      this.cmd = cmd;
      if (app.FreeAppointment)
      {
        durationTB.Visibility = Visibility.Hidden;
      }
      // A label longer than 23 characters keeps all words but the last on the first line and puts
      // the last word on a second line indented by two spaces; shorter labels are copied as they
      // are.
      if (app.Label.Length > 23)
      {
        string[] splitted = app.Label.Split(' ');
        for (int i = 0; i < splitted.Length - 1; i++)
          Label = String.Format("{0} {1}", Label, splitted[i]);
        Label = String.Format("{0}\n  {1}", Label, splitted[splitted.Length - 1]);
      }
      else
        Label = app.Label;
      this.calBrushes = calBrushes;
      this.visualDateSegments = visualDateSegments;
      this.visualApp = visualApp;

      CxButton[] b = {
          CxButton.Save,
          CxButton.Edit, //Upravit
          CxButton.Edit //Nový pacient
        };
      b[1].Content = "Up_ravit";
      b[1].Tag = "editBt";
      b[2].Content = "N_ový pacient";
      b[2].Tag = "newPacEditBt";
      b[0].TabIndex = 11;
      b[1].TabIndex = 12;
      b[2].TabIndex = 13;
      b[0].Width = 99;
      b[1].Width = 99;
      Buttons = b;

      // Must run after parent and app are assigned, because it reads the categories and app.Color.
      prepFacesCollection();

      // Loads activitiesList before anything below calls validateIsSaved.
      LoadActivities();

      timeContent.Foreground = calBrushes.Background;
      activityTB.LabelBrush = calBrushes.Background;
      activityTB.Foreground = calBrushes.Background;
      starToolTip.Foreground = calBrushes.brush_8; //ToolTipForeground
      starToolTip.Background = calBrushes.brush_4; //ToolTipBackground

      //nastav hodnoty z objednavky
      app.Color = app.Color;
      app.Activity = app.Activity;
      fillStar(true);

      activityTB.Value = app.Activity;
      model.SelectedActivity = app.Activity;

      // Setting the validator first lets setDurationValidator write its limits into it and fill
      // the duration list.
      var validatorForDuration = new IoValidator_AppDuration();
      validatorForDuration.validationCompleted += new EventHandler(validatorForDuration_validationCompleted);
      durationTB.Validator = validatorForDuration;
      setDurationValidator(app, validatorForDuration);

      // Passing false also writes app.Duration into durationTB, so the box shows the current
      // duration.
      setTimeContent(false);
      setNotifyByClickDocContent();

      if (!visualApp.IsAppInTimeSegment)
        favouriteButton.Visibility = Visibility.Collapsed;
    }

    #endregion constructor

    #region methods

    public StackPanel Cont
    {
      get { return MasterStack; }
    }

    /// <summary>
    /// Category ids of 100 and above are reduced by 100 to find their brush row, so id 103 takes
    /// the colours of row 3; an id outside the brush table keeps the colours it came with.
    /// </summary>
    public Category[] GetCategories()
    {
      Category[] categories = new Category[0];
      categories = parent.GetCategories().ToArray();

      // //nastaveni barev kategorii
      int i;
      var brushes = calBrushes.GetAppBrushesDefs();
      foreach (var item in categories)
      {
        i = item.Id;
        if (i >= 100)
        {
          i = i - 100;
        }
        if (i >= 0 && i < brushes.GetLength(0))
        {
          item.AppointmentBackgroundColor = brushes[i, 0];
          item.AppointmentFrameColor = brushes[i, 1];
          item.AppointmentTextColor = brushes[i, 2];
        }
      }

      return categories;
    }

    public Dictionary<ActivityContextType, Activity[]> GetCurrentContextActivities()
    {
      return parent.GetCurrentContextActivities();
    }

    public Activity[] GetUserSelectedFreeTimeBlocksAsActivities()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Writes the chosen face into app.Color. When the parent's ShowActivityByCategory is set (null
    /// counts as false), it also narrows the activity to one that belongs to that face.
    /// </summary>
    private void activityColorLb_ValueChanged(object sender, RoutedEventArgs e)
    {
      app.Color = (AppointmentFace)((AppoimtmentFaceItem)activityColorLb.Value).Id;

      bool showActivityByCategory = false;
      if (parent.ShowActivityByCategory != null)
      {
        showActivityByCategory = parent.ShowActivityByCategory.Value;
      }
      if (showActivityByCategory)
      {
        var all = activitiesList.SelectMany(a => a.Value).ToList();
        var related = new List<Activity>();

        var selectedFace = ((CxListBox)e.Source).Value;

        //najdu defaultni nabizene duration, kontroluji vsude
        foreach (var i in all)
        {
          int j = 0;
          // Drops the first four characters of the colour's name and parses the rest as the face
          // index; when parsing fails j stays 0.
          int.TryParse(i.Color.ToString().Remove(0, 4), out j);
          if (faces[j] == selectedFace)
          {
            related.Add(i);
          }
        }

        //vyber relevantni placeholder
        bool contains = false;
        foreach (var rel in related)
        {
          if (rel.Label == (activityTB.Value == null ? string.Empty : activityTB.Value.ToString()))
          {
            contains = true;
            break;
          }
        }
        // When the typed activity is not one of the face's activities, it is replaced by the first
        // one, and the forced check sends that activity's duration through
        // validatorForDuration_validationCompleted into app; with no matching activity the field
        // is cleared.
        if (!contains)
        {
          if (related.Count > 0)
          {
            activityTB.Value = related[0].Label;
            durationTB.Text = related[0].GetDuration().ToString();
            durationTB.ForceOnFlyTextCheck();
          }
          else
          {
            activityTB.Value = "";
          }
        }
      }
      validateIsSaved();
    }

    private void activityTB_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Both text and value changes update app.Activity. The model's SelectedActivity is set later
      // on the dispatcher, so it reads app.Activity once the current event has finished.
      if (app != null)
      {
        app.Activity = activityTB.Text;
        var model = this.DataContext as NewAppointmentBubble2Model;
        if (model != null)
        {
          this.Dispatcher.BeginInvoke(new Action(() =>
          {
            model.SelectedActivity = this.app.Activity;
          }));
        }
        validateIsSaved();
      }
    }

    private void activityTB_ValueChanged(object sender, RoutedEventArgs e)
    {
      app.Activity = activityTB.Value.ToString();
      var model = this.DataContext as NewAppointmentBubble2Model;
      if (model != null)
      {
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
          model.SelectedActivity = this.app.Activity;
        }));
      }
      validateIsSaved();
    }

    /// <summary>
    /// The choice is applied only when the checkbox loses focus. An unchecked box turns the
    /// notification off, and an undetermined state counts as checked.
    /// </summary>
    private void appNotifyByClickDoc_LostFocus(object sender, RoutedEventArgs e)
    {
      if (app != null && appNotifyByClickDoc != null)
        app.ClickDocNotifyOff = !appNotifyByClickDoc.IsChecked.GetValueOrDefault(true);
    }

    private void Category_IoShowPicker(object sender, RoutedEventArgs e)
    {
      // Without SearchInCtlCategory the handler returns at once and leaves the event unhandled.
      if (!parent.SearchInCtlCategory)
      {
        return;
      }

      var p = new CategorySearch(this, false);
      var point = activityColorLb.PointToScreen(new System.Windows.Point(0, 0));
      var activeScreen = System.Windows.SystemParameters.WorkArea;

      // When the control sits too near the bottom or right edge of the work area, the pop-up's
      // origin is moved up or left by a fixed offset from that edge.
      if (point.Y > activeScreen.Height - 510)
        point.Y = activeScreen.Height - 536;
      if (point.X > activeScreen.Width - 320)
        point.X = activeScreen.Width - 346;
      var o = activityColorLb._ShowAsEmptyWnd(p, point, animationTime: animationTime);
      if (o != null)
      {
        var item = (Category)o;
        // The chosen category is matched to a face by its label text; when several faces share the
        // label, the last one wins.
        var def = this.faces.LastOrDefault(i => i.Text == item.Label);
        if (def != null)
          activityColorLb.Value = def;
      }
      e.Handled = true;
    }

    private void CloseBtn_Click(object sender, RoutedEventArgs e)
    {
      ((UIElement)sender)._QuitMyWnd();
    }

    /// <summary>
    /// Forcing the check on leaving the field makes the validator raise validationCompleted, which
    /// copies the duration into app.
    /// </summary>
    private void durationTB_LostFocus(object sender, RoutedEventArgs e)
    {
      durationTB.ForceOnFlyTextCheck();
    }

    private void favouriteButton_Click(object sender, RoutedEventArgs e)
    {
      // Stops when the activity field has a validation error, or when validateIsSaved finds that
      // the current label, colour and duration are already stored.
      activityTB.Validate();
      if (activityTB.IsError)
        return;
      if (validateIsSaved())
        return;

      // Counts the loaded activities that match label, duration and colour together; any match
      // blocks the save and shows an error box.
      var allActDefs = activitiesList.SelectMany(a => a.Value)
        .Where(x => x.Label == app.Activity && x.GetDuration() == app.Duration && x.Color == app.Color).Count();
      if (allActDefs > 0)
      {
        var buttons = new[] { CxButton.OK };
        string message = "Již existuje činnost s tímto názvem, trváním a kategorii.";
        this._MyWindow()._ShowAsMessageBox("Činnost není možné uložit.", message, buttons, CxControls.CxMessageIcons.Error);
        return;
      }
      //pridat do povolenýh činností pro kontext právě vybraného vzhledu
      try
      {
        cz.valvivex.com.EBooking.GlobalActivityDef globalActDef = new GlobalActivityDef();
        globalActDef.ID = Guid.NewGuid();
        globalActDef.Color = this.app.Color;
        globalActDef.RecommendedDuration = this.app.Duration;
        globalActDef.Label = this.app.Activity;
        globalActDef.State = ActivityState.ENABLED;
        globalActDef.Note = string.Empty;

        // The definition is first registered globally and then added to the rule day segment that
        // the on-screen appointment belongs to, identified by calendar, rule, user, date and start
        // time.
        parent.SetGlobalActivity(globalActDef);

        parent.AddGlobalActivityToRuleDaysegment(this.app.CalendarId, this.visualApp.RuleID, this.visualApp.UserID, this.visualApp.Date, this.visualApp.BeginTime, globalActDef);

      }
      catch (FaultException<ExceptionDetail> ex)
      {
        // A fault with no detail is reported with a generic message, and the activities are not
        // reloaded.
        string message = string.Empty;
        if (ex.Detail != null)
        {
          message = ex.Detail.Message;
        }
        else
        {
          message = "Chyba při ukládání požadavku.";
        }
        favouriteButton._ShowAsMessageBox("Chyba", message, new[] { CxControls.CxButton.OK }, CxControls.CxMessageIcons.Error);
        return;
      }

      LoadActivities(); //opětovné načtení pro ověření, že již činnost existuje
      validateIsSaved();
    }

    /// <summary>
    /// A filled star means the current activity is already saved. An empty star keeps the outline
    /// colour and takes the button background as its fill.
    /// </summary>
    private void fillStar(bool isFilled)
    {
      if (isFilled)
      {
        this.starIco.Fill = this.calBrushes.AppointmentColor_3;
        this.starIco.Stroke = this.calBrushes.AppointmentColor_3;
      }
      else
      {
        this.starIco.Fill = this.favouriteButton.Background;
        this.starIco.Stroke = this.calBrushes.AppointmentColor_3;
      }
    }

    /// <summary>
    /// The selected face id is passed to the activity search so it can filter by category. The
    /// search's result, or null when nothing is picked, comes back from _ShowAsEmptyWnd.
    /// </summary>
    private void inputBox_IoShowPicker(object sender, RoutedEventArgs e)
    {
      int colorId = ((AppoimtmentFaceItem)activityColorLb.Value).Id;

      bool showActivityByCategory = false;
      if (parent.ShowActivityByCategory != null)
      {
        showActivityByCategory = parent.ShowActivityByCategory.Value;
      }

      bool displayOnlySelActionWH = false;
      if (parent.DisplayOnlySelActionWH != null)
      {
        displayOnlySelActionWH = parent.DisplayOnlySelActionWH.Value;
      }

      bool isCalled4CreateActivityRule = false;

      var a = new ActivityTypesSearch(this, isCalled4CreateActivityRule, showActivityByCategory, colorId, this.app.CalendarId, false, displayOnlySelActionWH, false);
      var point = activityTB.PointToScreen(new System.Windows.Point(0, 0));
      var activeScreen = System.Windows.SystemParameters.WorkArea;

      if (point.Y > activeScreen.Height - 468)
        point.Y = activeScreen.Height - 494;
      var o = activityTB._ShowAsEmptyWnd(a, point, animationTime: animationTime);
      if (o != null)
      {
        var i = (Activity)o;
        activityTB.Value = i.Label;
        activityTB.Text = i.Label;
        activityColorLb.Value = faces[(int)i.Color];
        // Only a new, non-free appointment takes the activity's recommended duration, with EndTime
        // recomputed from BeginTime: a 9:00 start with 30 minutes ends at 9:30. Otherwise only
        // colour and label change.
        if (cmd == AppointmentUICommand.New && !app.FreeAppointment) //15.3.2018: zaplé barva a duration jde v novém add/remove kontextu, 
        {                                                            //ale právě u nového voleb typu s novým trváním veškerou přecházejících rules nebudu rušit!
          app.Duration = i.GetDuration();
          app.EndTime = app.BeginTime.Add(TimeSpan.FromMinutes(app.Duration));
        }
        app.Color = i.Color;
        app.Activity = i.Label;
        setTimeContent(false);
        durationTB.ForceOnFlyTextCheck();
      }
      e.Handled = true;
    }

    private void LoadActivities()
    {
      activitiesList = GetCurrentContextActivities();
    }

    private void prepFacesCollection()
    {
      var categories = parent.GetCategories();
      var brushes = calBrushes.GetAppBrushesDefs();
      // The last brush row is left out, so faces has one item fewer than the brush table.
      int total = brushes.GetLength(0) - 1; //Default barva nemá vyplněné sloupce Label
      faces = new AppoimtmentFaceItem[total];
      var j = 0;
      string s = "";
      for (int i = 0; i < total; i++)
      {
        j = i;
        s = "";
        // Each face takes the label of the category with the same id, or an empty text when none
        // matches.
        foreach (var item in categories)
        {
          if (item.Id == j)
          {
            s = item.Label;
            break;
          }
        }
        faces[i] = new AppoimtmentFaceItem(i, brushes[i, 0], brushes[i, 1], brushes[i, 2], s);
      }
      //+ vyplnit bublinu s Barvami
      activityColorLb.Presenter = new AppointmentFacePresenter();
      var e = new IoEnumList();
      foreach (var item in faces)
      {
        var p = new AppointmentFacePresenter(item);
        e.Add(new IoEnumItem(item, item.Text, p));
      }
      activityColorLb.Enum = e;

      // The Default colour falls back to the first face.
      if (app.Color.ToString() != "Default")
      {
        activityColorLb.Value = faces[(int)this.app.Color];
      }
      else
      {
        activityColorLb.Value = faces[0];
      }
    }

    void setDurationValidator(AppointmentCli app, IoValidator_AppDuration validatorForDuration)
    {
      // 1439 minutes from midnight minus the start gives the room left in the day, so an
      // appointment starting at 22:30 (1350 minutes) can last at most 89 minutes.
      var appMaxDuration = TimeSpan.FromMinutes(1439) - app.BeginTime; //od začátku do půlnoci.
      var minutes = (int)appMaxDuration.TotalMinutes;
      validatorForDuration.MaxDurationToMidnight = minutes;
      validatorForDuration.MaxDurationToOverlap = 9999;

      visualApp.UIReArrange(this.app);
      IEnumerable<IDateSegment> dateSegments = this.visualDateSegments;
      // Without a date segment for the appointment's date and calendar, the working-hours and
      // overlap limits are not set and the duration list gets no items.
      var dateSegment = dateSegments.FirstOrDefault(x => x.Date == this.app.Date && x.CalendarId == app.CalendarId);

      if (dateSegment != null)
      {
        int maxDurationToEndOfWorkingHours = 0;
        var segment = dateSegment.ITimeSegments.Where(x => x.BeginTime <= this.app.BeginTime && x.EndTime > this.app.BeginTime).FirstOrDefault();
        if (segment != null)
        {
          maxDurationToEndOfWorkingHours = (int)(segment.EndTime - this.app.BeginTime).TotalMinutes;
        }
        validatorForDuration.MaxDurationToEndOfWorkingHours = maxDurationToEndOfWorkingHours;

        //VISUAL OVERLAP
        var visual = dateSegment.IAppointments.Where(x => (x.Id != this.app.Id && !x.FreeAppointment) && (x.BeginTime >= this.app.BeginTime || (x.BeginTime < this.app.BeginTime && x.EndTime > this.app.BeginTime))).OrderBy(x => x.BeginTime).FirstOrDefault();

        if (visual != null)
        {
          // Minutes from this appointment's start to the next non-free appointment. An appointment
          // that began earlier and is still running gives a negative value, which is clamped to 0.
          var visMinutes = (int)(visual.BeginTime - app.BeginTime).TotalMinutes;
          if (visMinutes < 0)
            visMinutes = 0;
          durationTB.Help = String.Format("Délka trvání objednávky v minutách.\nMaximální doba trvání (do další objednávky) je {0} min.", visMinutes);
          validatorForDuration.MaxDurationToOverlap = visMinutes;
        }

        // The list limit is the overlap limit, or the midnight limit when no next appointment
        // exists, further lowered by the working-hours limit when that is positive. For a 14:00
        // start with the segment ending at 16:00 (120) and the next appointment at 15:00 (60), the
        // limit is 60.
        var minLimit = validatorForDuration.MaxDurationToOverlap == 9999 ? validatorForDuration.MaxDurationToMidnight : validatorForDuration.MaxDurationToOverlap;
        if (validatorForDuration.MaxDurationToEndOfWorkingHours > 0 && validatorForDuration.MaxDurationToEndOfWorkingHours < minLimit)
          minLimit = validatorForDuration.MaxDurationToEndOfWorkingHours;

        setListboxItems(minLimit);
      } //end if (dateSegment != null)
    }

    /// <summary>
    /// Offers every 5 minutes up to 60, then only multiples of 15, and always the limit itself. A
    /// limit of 100 gives 5…60, 75, 90 and 100; a limit of 73 gives 5…60 and 73; a limit below 5
    /// gives no items.
    /// </summary>
    private void setListboxItems(int maxListboxDuration)
    {
      for (int i = 5; i <= maxListboxDuration; i++)
      {
        if (i % 5 == 0 || i == maxListboxDuration)
        {
          if (i <= 60)
            durationTB.Enum.Add(new IoEnumItem(i, String.Format("{0} minut", i)));
          else if (i % 15 == 0) //15minut, 45minut, 75minut,...
            durationTB.Enum.Add(new IoEnumItem(i, String.Format("{0} minut", i)));
          else if (i == maxListboxDuration) //pokud nelze volné místo vyplnit celé konfigurovatelné délky minutami ale je menší, přidám i tuto nejposlednější.
            durationTB.Enum.Add(new IoEnumItem(i, String.Format("{0} minut", i)));

        }
      }
    }

    private void setTimeContent(bool isDurationTBCall)
    {
      // Hours have no leading zero, so a 9:05 start and 35-minute duration shows 9:05-9:40
      // followed by the date as day.month.year.
      timeContent.Value = string.Format("{1}-{2}, {3}", app.Label, app.BeginTime.ToString("h\\:mm"), app.EndTime.ToString("h\\:mm"), app.Date.ToString("dd.MM.yyyy"));
      // When called from the duration validator, durationTB is already up to date and is not
      // written again.
      if (!isDurationTBCall)
      {
        durationTB.Value = app.Duration;
        durationTB.Text = app.Duration.ToString();
      }
    }

    private void setNotifyByClickDocContent()
    {
      appNotifyByClickDoc.IsChecked = !app.ClickDocNotifyOff;
    }

    private bool validateIsSaved()
    {
      // Rearranges the on-screen appointment from the current app values before the saved state is
      // checked.
      visualApp.UIReArrange(this.app);

      //pokud není existuje aktivita přímo s danou barvou a trvání, tak nabídnout btnSave
      var alExisit = activitiesList.SelectMany(a => a.Value).Where(x => x.Label == app.Activity).FirstOrDefault();
      if (alExisit == null)
      {
        this.fillStar(false);
        return false;
      }
      if (alExisit.Color == app.Color && alExisit.GetDuration() == app.Duration)
      {
        this.fillStar(true);
        return true;
      }
      this.fillStar(false);
      return false;
    }

    /// <summary>
    /// Takes the validator's final value as the duration, writes it back to the list box and to
    /// app, and moves EndTime so it equals BeginTime plus that many minutes.
    /// </summary>
    private void validatorForDuration_validationCompleted(object sender, EventArgs e)
    {
      var duration = ((CxControls.IoValidator_AppDuration)sender).ValidatorValue;
      durationTB.Value = duration;
      durationTB.Text = duration.ToString();
      app.Duration = duration;
      app.EndTime = app.BeginTime.Add(TimeSpan.FromMinutes(app.Duration));
      validateIsSaved();
      setTimeContent(true);
    }

    #endregion methods
  }
}
