/*
 * Dialog for building a day segment, driven by the NewDaysegmentModel in its DataContext. After a
 * DataContext change the model's Reloaded event refills the colour list and a Yes/No question
 * service is set. The colour list turns each model face into an item with its own presenter, and
 * the chosen item's Id is written back to the model as an AppointmentFace. Button clicks and
 * Escape call the model to move activities between the two lists, save or close.
 */
namespace EBooking.WorkingHours;
using CalendarCntlTypes;
using CxControls;
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

/// <summary>
/// Interaction logic for NewDaysegmentUserControl.xaml
/// </summary>
public partial class NewDaysegmentUserControl : UserControl
{
    public NewDaysegmentUserControl()
    {
        InitializeComponent();

        this.DataContextChanged += (sender, e) =>
        {
            var oldModel = e.OldValue as NewDaysegmentModel;
            if (oldModel != null)
            {
                oldModel.Reloaded -= LoadFaces;
            }
            // Deferred at DataBind priority; each new model gets its own Reloaded subscription and
            // question service.
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                var model = DataContext as NewDaysegmentModel;
                if (model != null)
                {
                    model.Reloaded -= LoadFaces;
                    model.Reloaded += LoadFaces;
                    model.QuestionMessageService = (caption, msg) =>
                    {
                        bool result = false;
                        // Dispatcher.Invoke runs the dialog on this control's thread and waits for
                        // it, so the model may ask from another thread and still get the answer
                        // back; a null button counts as No.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            var ansButt = this._ShowAsMessageBox(caption, msg, new List<CxButton>() { CxButton.Yes, CxButton.No }, CxMessageIcons.Question, ParkingMode.Dislocation) as CxButton;

                            result = ansButt != null && ansButt.SysName == CxButton.Yes.SysName;
                        }));

                        return result;
                    };
                }
            }));
        };
    }

    private void closeButton_Click(object sender, RoutedEventArgs e)
    {
        var model = DataContext as NewDaysegmentModel;
        if (model != null)
        {
            model.Close();
        }
    }

    private void colorSegmentCb_LostFocus(object sender, RoutedEventArgs e)
    {
        // Marked handled so the list's LostFocus does not travel further up the tree.
        e.Handled = true;
    }

    private void colorSegmentCb_ValueChanged(object sender, RoutedEventArgs e)
    {
        var source = (CxListBox)e.Source;
        // Only an AppoimtmentFaceItem value is used; any other value leaves the model's face
        // unchanged and the event unhandled.
        var appitem = source.Value as AppoimtmentFaceItem;
        if (appitem != null)
        {
            (DataContext as NewDaysegmentModel).SelectedAppFace = (AppointmentFace)(appitem.Id);
            e.Handled = true;
        }
    }

    private void LoadFaces()
    {
        var model = DataContext as NewDaysegmentModel;
        var faces = model.Faces;

        // The list presenter is set before the item list is replaced.
        colorSegmentCb.Presenter = new WHAppointmentFacePresenter(235);

        var iolist = new IoEnumList();
        int i = 0;
        foreach (var face in faces)
        {

            var wigdetForFace = new WHAppointmentFacePresenter(face, 235);
            // Each item's key is its position as text, "0", "1" and so on, in the order of
            // model.Faces.
            iolist.Add(new IoEnumItem(face, i.ToString(), wigdetForFace));
            i++;
        }
        this.colorSegmentCb.Enum = iolist;
        // A face other than Default selects the item whose Id equals the face's integer value, for
        // example 3 selects the face with Id 3, or null if none matches; Default selects the first
        // face, so Faces must not be empty then.
        if (model.SelectedAppFace.ToString() != "Default")
        {
            this.colorSegmentCb.Value = model.Faces.FirstOrDefault((appitem) => appitem.Id == (int)model.SelectedAppFace);
        }
        else
        {
            this.colorSegmentCb.Value = model.Faces[0];
        }
        this.colorSegmentCb.Validate();
    }

    private void moveallleft_Click(object sender, RoutedEventArgs e)
    {
        var model = DataContext as NewDaysegmentModel;
        if (model != null)
        {
            model.MoveAllToLeft();
        }
    }

    private void moveallright_Click(object sender, RoutedEventArgs e)
    {
        var model = DataContext as NewDaysegmentModel;
        if (model != null)
        {
            model.MoveAllToRight();
        }
    }

    private void moveselectedleft_Click(object sender, RoutedEventArgs e)
    {
        var model = DataContext as NewDaysegmentModel;
        if (model != null)
        {
            model.MoveSelectedToLeft();
        }
    }

    private void moveselectedright_Click(object sender, RoutedEventArgs e)
    {
        var model = DataContext as NewDaysegmentModel;
        if (model != null)
        {
            model.MoveSelectedToRight();
        }
    }

    private void saveButton_Click(object sender, RoutedEventArgs e)
    {
        var model = DataContext as NewDaysegmentModel;
        if (model != null)
        {
            model.Save();
        }
    }
    private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Escape closes through the model and is marked handled only when a model is present;
        // otherwise the key passes on.
        if (e.Key == Key.Escape)
        {
            var model = DataContext as NewDaysegmentModel;
            if (model != null)
            {
                model.Close();
                e.Handled = true;
            }
        }
    }
}
