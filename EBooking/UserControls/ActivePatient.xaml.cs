/*
 * Shows the active patient and relays its buttons. The arrow button, the name label or the model's
 * PopPatientSelectionEvent open a PatientSearch pop-up, and its pick becomes the model's active
 * patient. The other buttons call ActivePatientModel methods or raise this control's events for
 * the host. The plus button tells a click from a drag using the mousePressed and otherClickBlock
 * flags, which its preview mouse handlers share. Entry to and exit from the patient search are
 * traced when the ssIntf switch is enabled.
 */
#region using directives
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;

using CxControls;
using cz.valvivex.com.EBooking;
using System.Windows.Media;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xaml;
using System.Windows.Input;
using System.ComponentModel;

using CalendarCntl;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
#endregion

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for ActivePatient.xaml
    /// </summary>
    public partial class ActivePatient : UserControl
    {
        /// <summary>
        /// Trace switch named after the lower-cased class name, enabled by its "1" default value
        /// unless configuration overrides it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ActivePatient).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ActivePatient).ToString(), "1");

        public ActivePatient()
        {
            InitializeComponent();

            // Deferred to DataBind priority so the handler attaches after the new DataContext is
            // in place, to whatever ActivePatientModel the context becomes.
            this.DataContextChanged += (s, e) =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() =>
                {
                    ActivePatientModel apm = DataContext as ActivePatientModel;
                    if (apm != null)
                    {
                        apm.PopPatientSelectionEvent += () =>
                        {
                            activePatient_SelectPatient();
                        };
                    }
                }));
            };
        }

        public string PatientName
        { 
            get { return activePatientName.Content.ToString(); } 
            // The setter does nothing; the name comes only from the label content.
            set { } 
        }

        private Point dragStartPoint;
        /// <summary>
        /// mousePressed marks a press that may still become a drag; otherClickBlock stops new
        /// presses from being tracked after a click or drag, until the pointer re-enters the
        /// button.
        /// </summary>
        private bool mousePressed = false, otherClickBlock = false;

        private void activePatient_SelectPatient()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+activePatient_SelectPatient|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            if (PresentationSource.FromVisual(activePatientName) == null)
            {
                return;
            }
            System.Windows.Point relativeLocation = TransformToAncestor(this).Transform(new Point(0, 0));
            Point posPoint = activePatientName.PointToScreen(new Point(-20, -17));

            ActivePatientModel model = DataContext as ActivePatientModel;
            if (model != null)
            {

                FrameworkElement source = this;
                
                // A new search model is made for each opening. It is initialised with the view's
                // dispatcher before the window is shown, and disposed once the window returns,
                // before its result is applied.
                PatientSearchModel psm = new PatientSearchModel(model.PatientSearch, model.PresenceConfig, searchVirtualPacs: true);
                PatientSearch search = new PatientSearch(psm);
                psm.Init(search.Dispatcher);
                // The search closes itself (QuitMode.Modal); the return value is the picked
                // patient, or null when nothing was chosen.
                var patientSelected = CxControls._Extensions._ShowAsEmptyWnd(source, search, posPoint, QuitMode.Modal, AnimationMode.SlideFromRight, model.AnimationTime);
                
                psm.Dispose();
                if (patientSelected != null)
                {
                    model.SetActivePatient((AbstractPatient)patientSelected);
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-activePatient_SelectPatient|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        private void activePatientClearFilter_Click(object sender, RoutedEventArgs e)
        {
            ActivePatientModel model = DataContext as ActivePatientModel;
            if (model != null)
            {
                model.ResetActivePatientName();
            }
        }

        public event MouseEventHandler PlusButtonDrag;
        public event MouseEventHandler PlusButtonClick;
        private void plusButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (otherClickBlock)
            {
                return;             
            }
            mousePressed = true;
            dragStartPoint = e.GetPosition(plusButton);
        }

        private void plusButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
            // When the button has click listeners, a completed press blocks further drag tracking
            // until the pointer re-enters; the PlusButtonClick event itself is raised from
            // plusButton_Click.
            if (PlusButtonClick != null)
            {
                if (mousePressed)
                {
                    mousePressed = false;                       
                    otherClickBlock = true;
                }
            }
            mousePressed = false;
        }
        private void plusButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (PlusButtonDrag != null)
            {
                if (mousePressed)
                {
                   
                    Point difPoint = e.GetPosition(plusButton);
                    
                    // A drag starts when the Manhattan distance from the press point exceeds 3 px.
                    // For example, a press at (10,10) and a move to (12,12) give 2+2=4, so
                    // PlusButtonDrag fires once and tracking stops.
                    if ((int)(Math.Abs(difPoint.X - dragStartPoint.X) + Math.Abs(difPoint.Y - dragStartPoint.Y)) > 3)
                    {
                        mousePressed = false;                                            
                        otherClickBlock = true;

                        // Every event this control raises passes null event args, so handlers must
                        // not read them.
                        PlusButtonDrag(this, null);
                    }                   
                }
            }
        }
       
        private void plusButton_Click(object sender, RoutedEventArgs e)
        {
            if (PlusButtonClick != null)
            {
                PlusButtonClick(this, null);
            }
        }

        private void openPatInG2_Click(object sender, RoutedEventArgs e)
        {
            ActivePatientModel model = DataContext as ActivePatientModel;
            if (model != null)
            {
                model.OpenActivePatient();
            }
        }
       
        private void patientNoteButton_Click(object sender, RoutedEventArgs e)
        {
            if (PatientNoteButtonClick != null)
            {
                // The sender passed on is the note button, not this control.
                PatientNoteButtonClick(sender, null);
            }
        }
        
        private void patientSummaryButton_Click(object sender, RoutedEventArgs e)
        {
            if (PatientSummary != null)
            {
                PatientSummary(sender, null);
            }
        }

        private void arrowPatientListButton_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+arrowPatientListButton_Click|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            activePatient_SelectPatient();
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-arrowPatientListButton_Click|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        public event MouseEventHandler PatientSummary;
        public event MouseEventHandler PatientNoteButtonClick;

        private void plusButton_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void plusButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the button is the only place where otherClickBlock is reset.
            otherClickBlock = false;
        }
    }
}
