/*
 * Edits working-hours exceptions through a WHExceptionsModel taken from the DataContext. When that
 * context arrives, the model is initialised with this control's dispatcher, the colour list is
 * filled, and the model is given callbacks for errors, yes/no questions and closing, all of which
 * run on the UI thread. Clicking a row makes it the model's SelectedItem. The model's property
 * changes then move the colour list to that item's colour, and picking a colour writes back to
 * SelectedItem.Color. The planning-source filter is filled on Loaded and pushes each choice to
 * PlanningSourceFilter.
 */
using cz.valvivex.com.EBooking;
using CxControls;
using EBooking.UserControls;
using EBooking.WorkingHours;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EBooking.Forms
{
  /// <summary>
  /// Interaction logic for WorkingHoursExceptionsForm.xaml
  /// </summary>
  public partial class WorkingHoursExceptionsForm : UserControl
  {
    /// <summary>
    /// These callbacks are handed to the model in the DataContextChanged handler, so the model can
    /// close the form, report errors and ask questions.
    /// </summary>
    private Action cancelUIAction;
    private Action<string> errorUIAction;

    private bool modified = false;

    private Func<string, string, bool> questionUIFunction;
    public WorkingHoursExceptionsForm()
    {
      InitializeComponent();

      cancelUIAction = InvokeCancelUIAction;

      errorUIAction = InvokeErrorUIAction;

      questionUIFunction = InvokeQuestionUIFunction;

      // Init runs before LoadFaces reads model.Faces, and the services are attached only after
      // that; a context that is not a WHExceptionsModel is ignored.
      this.DataContextChanged += (sender, e) =>
      {
        var model = this.DataContext as WHExceptionsModel;
        if(model != null)
        {
          model.Init(this.Dispatcher);
          LoadFaces();
          model.ErrorMessageService = errorUIAction;
          model.CancelService = cancelUIAction;
          model.QuestionMessageService = questionUIFunction;
        }
      };
    }

    /// <summary>
    /// Keeps a date box's calendar picker on the typed date; text that does not parse leaves the
    /// picker where it was.
    /// </summary>
    private static void SelectDatePickerDate(object sender)
    {
      DateTime date;
      var datebox = sender as CxTextBox;
      if (datebox == null)
        return;

      if (DateTime.TryParse(datebox.Text, out date))
      {
        var pPicker = datebox.Picker as IoPicker_Calendar;
        if (pPicker != null)
          pPicker.SetDate(date);
      }
    }

    private void closeBt_Click(object sender, RoutedEventArgs e)
    {
      closeForm();
    }

    private void closeForm()
    {
      // The window result is "WorkingHoursExceptions" when the model has saved or deleted an
      // exception and an empty string otherwise.
      modified = (this.DataContext as WHExceptionsModel)?.Modified == true;
      if (this._IsMyWndReady())
        this._QuitMyWnd(modified ? "WorkingHoursExceptions" : "");
    }

    private void ColorCb_ValueChanged(object sender, RoutedEventArgs e)
    {
      var model = this.DataContext as WHExceptionsModel;
      if(model != null)
      {
        // Matches by Id, so the list value only has to be an AppoimtmentFaceItem with the same Id
        // as one in model.Faces; when none matches, the colour is left unchanged.
        var affectedItem = model.Faces.FirstOrDefault(f => f.Id == ((AppoimtmentFaceItem)this.colorLb.Value).Id);
        if(affectedItem != null)
        {
          model.SelectedItem.Color = (AppointmentFace)affectedItem.Id;
        }
      }
    }

    private void dateFromTb_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      SelectDatePickerDate(sender);
    }

    private void dateToTb_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      SelectDatePickerDate(sender);
    }

    private void GridItemTemplate_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Uses an exact type check, so only the template's plain Grid selects a row.
      if(sender != null && sender.GetType() == typeof(Grid))
      {
        var original = (sender as Grid).DataContext as WHExceptionPresenter;
        var model = this.DataContext as WHExceptionsModel;
        if(model != null && original != null)
        {
          model.SelectedItem = original;
        }
      }
    }

    private void InvokeCancelUIAction()
    {
      closeForm();
    }

    private void InvokeErrorUIAction(string msg)
    {
      // Dispatcher.Invoke lets the model raise errors from any thread.
      this.Dispatcher.Invoke(new Action(() => { this._ShowAsMessageBox("Chyba", msg, new[] { CxButton.OK }, CxMessageIcons.Error); }));
    }

    /// <summary>
    /// Dispatcher.Invoke blocks until the dialog closes, so result is set before it is returned.
    /// Any response other than Yes, including none, yields false.
    /// </summary>
    private bool InvokeQuestionUIFunction(string caption, string msg)
    {
      var result = false;
      this.Dispatcher.Invoke(new Action(() =>
      {
        var response = (CxButton)this._ShowAsMessageBox(caption, msg, new[] { CxButton.Yes, CxButton.No }, CxMessageIcons.Question);
        result = response != null && response.SysName == CxButton.Yes.SysName;
      }));
      return result;
    }

    private void LoadFaces()
    {
      var model = this.DataContext as WHExceptionsModel;
      if(model != null)
      {
        // The handler is detached while the list is rebuilt; otherwise setting listbox.Value would
        // fire ColorCb_ValueChanged and overwrite SelectedItem.Color.
        this.colorLb.ValueChanged -= new RoutedEventHandler(ColorCb_ValueChanged);
        SetFacesToListbox(this.colorLb, model);
        this.colorLb.ValueChanged += new RoutedEventHandler(ColorCb_ValueChanged);
      }
    }

    private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if(e.PropertyName == "SelectedItem")
      {
        var model = this.DataContext as WHExceptionsModel;
        if(model != null && model.SelectedItem != null)
        {
          // The enum value named "Default" has no matching face Id, so the first face is shown
          // instead; this assumes Faces is not empty.
          if (model.SelectedItem.Color.ToString() != "Default")
          {
            var affectedItem = model.Faces.FirstOrDefault(appitem => appitem.Id == (int)model.SelectedItem.Color);
            this.colorLb.Value = affectedItem;
          }else
          {
            this.colorLb.Value = model.Faces[0];
          }

          this.colorLb.Validate();
        }
      }
      // Edit mode changes the presenter width, so the list is rebuilt.
      if(e.PropertyName == "IsEditMode")
      {
        LoadFaces();
      }
    }

    private void SetFacesToListbox(CxListBox listbox, WHExceptionsModel model)
    {
      var faces = model.Faces;
      // A null face list becomes empty, leaving the list without entries and with a null value.
      faces = faces == null ? new AppoimtmentFaceItem[] { } : faces;

      // Items are 300 wide in edit mode and 325 otherwise.
      int width = model.IsEditMode ? 300 : 325;

      listbox.Validator = new WorkingHours.DummyAppFaceIOValidator();
      listbox.Presenter = new WorkingHours.WHAppointmentFacePresenter(width);

      var iodata = new IoEnumList();
      var i = 0;
      foreach(var face in faces)
      {
        var uictrl = new WorkingHours.WHAppointmentFacePresenter(face, width);

        // Each face is keyed by its position as a string, for example "0", "1", "2".
        iodata.Add(new IoEnumItem(face, i.ToString(), uictrl));
        i = i + 1;
      }

      listbox.Enum = iodata;
      
      // The selection defaults to the first face and follows SelectedItem.Color when an item is
      // selected.
      var appFace = faces.FirstOrDefault();
      if(model.SelectedItem != null)
      {
        appFace = faces.FirstOrDefault(f=> f.Id == (int)model.SelectedItem.Color);
      }

      listbox.Value = appFace;
      listbox.Validate();
    }

    private void sourceFilterListBox_ValueChanged(object sender, RoutedEventArgs e)
    {
      var model = this.DataContext as WHExceptionsModel;
      if(model != null)
      {
        model.PlanningSourceFilter = (PlanningSource)this.sourceFilterListBox.Value;
      }
    }

    private void sourceWHExcTB_IoShowPicker(object sender, RoutedEventArgs e)
    {
      WHExceptionsModel model = this.DataContext as WHExceptionsModel;
      if (model == null)
        return;

      // The list model is disposed when the picker closes. A null dialog result means cancel, and
      // the planning sources stay as they were.
      using (var doubleMultiSelectModel = model.GetDoubleMultiSelectListModel("Zdroje dovolené", "Zdroje dovolené(aktivní)", "Pouze aktivní"))
      {
        var doubleMultiSelect = new DoubleMultiSelectList();
        doubleMultiSelect.DataContext = doubleMultiSelectModel;

        FrameworkElement pParent = sender as Button;
        var result = doubleMultiSelect._ShowAsDialogBub(pParent, ParkingMode.ScreenCenter, QuitMode.Modal, CxBubble.BubblePointerEnum.TopLeft);
        if (result == null)
          return;

        model.SetPlanningSourcesFromDoubleMultiSelectList(doubleMultiSelectModel);
      }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      WHExceptionsModel model = this.DataContext as WHExceptionsModel;
      if(model != null)
      {
        // This runs on every Loaded event, which can occur more than once.
        model.PropertyChanged -= model_PropertyChanged;
        model.PropertyChanged += model_PropertyChanged;

        var list = model.GetAllPlanningSources().Select(item => new IoEnumItem(item, item.Name)).ToList();

        IoEnumList ioList = new IoEnumList();
        ioList.AddRange(list);

        this.sourceFilterListBox.Enum = ioList;
        // Preselects the source whose Id is Guid.Empty. ValueChanged is subscribed only
        // afterwards, so this initial choice does not set PlanningSourceFilter.
        this.sourceFilterListBox.Value = list.Where(item => ((PlanningSource)item.Value).Id == Guid.Empty).Select(item => (PlanningSource)item.Value).FirstOrDefault();
      }

      this.sourceFilterListBox.ValueChanged -= sourceFilterListBox_ValueChanged;
      this.sourceFilterListBox.ValueChanged += sourceFilterListBox_ValueChanged;
    }
  }
}
