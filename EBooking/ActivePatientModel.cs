/*
 * Exposes the active patient's name and display flags to the view and forwards patient actions to
 * the parent. It holds no patient state of its own. Every getter reads the parent, and a handler
 * on the parent's PropertyChanged turns parent property names into this model's notifications; for
 * example, ActivePatientAbstract refreshes the name, the cancel button and both visibility flags.
 * Setting or clearing the patient writes the parent's ActivePatientAbstract, and the view sees the
 * change only through that parent notification. Notifications are written to the trace when the
 * switch is enabled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace EBooking
{
    public class ActivePatientModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Trace switch named after the lowercased class name, with default value 1, so tracing is
        /// on unless configuration sets it otherwise.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ActivePatientModel).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(ActivePatientModel),
            "1");
        /// <summary>
        /// Kept so Dispose can remove the same delegate from the parent.
        /// </summary>
        private readonly PropertyChangedEventHandler propertyChangedHandler;
        private IActivePatientModelParent parent;

        /// <summary>
        /// Raised by PopPatientSelection; with no handler attached, that call does nothing.
        /// </summary>
        public event Action PopPatientSelectionEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        public ActivePatientModel(IActivePatientModelParent parent)
        {
            this.parent = parent;

            this.propertyChangedHandler = (s, e) =>
            {
                switch (e.PropertyName)
                {
                    case "ActivePatientAbstract":
                        this.OnPropertyChanged("CancelButtonStatus");
                        this.OnPropertyChanged("ActivePatientName");
                        this.OnPropertyChanged("IsPatientNoteVisible");
                        this.OnPropertyChanged("IsPatientSummaryVisible");
                        break;

                    case "IsPatientSummaryEmbededForm":
                        this.OnPropertyChanged("IsExitToolTipForAltF2Button");
                        break;

                    case "PinnedCalendars":
                        this.OnPropertyChanged("IsCalendarControlVisible");
                        break;

                    case "PatientNoteEnabled":
                        this.OnPropertyChanged("IsPatientNoteVisible");
                        break;

                    default:
                        break;
                }
            };
            this.parent.PropertyChanged += this.propertyChangedHandler;
        }

        /// <summary>
        /// A real patient shows its getPatientLabel text, and a virtual one shows name and Rc
        /// separated by two spaces. No patient, or any other type, gives an empty string.
        /// </summary>
        [Bindable(true)]
        public string ActivePatientName
        {
            get
            {
                var name = string.Empty;
                if (this.parent.ActivePatientAbstract != null)
                {
                    switch (this.parent.ActivePatientAbstract.PatientType)
                    {
                        case AbstractPatient.AbstractPatientType.Real:
                            name = this.parent.ActivePatientAbstract.PatientReal.getPatientLabel();
                            break;

                        case AbstractPatient.AbstractPatientType.Virtual:
                            name = string.Format("{0}  {1}", this.parent.ActivePatientAbstract.PatientVirtual.Name,
                                this.parent.ActivePatientAbstract.PatientVirtual.Rc);
                            break;
                    }
                }
                return name;
            }
        }

        public int AnimationTime
        {
            get
            {
                return this.parent.AnimationTime;
            }
        }

        /// <summary>
        /// Hidden whenever the name is empty, so no patient means no cancel button. The setter
        /// ignores the value and only raises a traced change notification, which makes the getter
        /// be read again.
        /// </summary>
        [Bindable(true)]
        public Visibility CancelButtonStatus
        {
            get
            {
                if (string.IsNullOrEmpty(this.ActivePatientName))
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }

            set
            {
                if (this.PropertyChanged != null)
                {
                    Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "CancelButtonStatus", this.ToString(), DateTime.Now.ToString("o"), ""));
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CancelButtonStatus"));
                }
            }
        }

        [Bindable(true)]
        public bool IsCalendarControlVisible
        {
            get
            {
                return this.parent.CalendarBehaviourModel.IsCalendarControlVisible;
            }
        }

        [Bindable(true)]
        public bool IsExitToolTipForAltF2Button
        {
            get
            {
                return this.parent.IsPatientSummaryEmbededForm;
            }
        }

        /// <summary>
        /// True only when a patient is active and the parent's PatientNote equals true. It is
        /// refreshed on both ActivePatientAbstract and PatientNoteEnabled changes.
        /// </summary>
        [Bindable(true)]
        public bool IsPatientNoteVisible
        {
            get
            {
                return this.parent.ActivePatient != null && this.parent.PatientNote == true;
            }
        }

        [Bindable(true)]
        public bool IsPatientSummaryVisible
        {
            get
            {
                return this.parent.ActivePatient != null;
            }
        }

        public IPatientSearchDataManager PatientSearch
        {
            get
            {
                return this.parent.PatientSearch;
            }
        }

        /// <summary>
        /// The parent itself serves as the presence configuration.
        /// </summary>
        public IPresenceConfig PresenceConfig => this.parent;

        public void Dispose()
        {
            this.parent.PropertyChanged -= this.propertyChangedHandler;
        }

        /// <summary>
        /// Queues an open request for the active patient's PatientAisId; does nothing when no
        /// patient is active.
        /// </summary>
        public void OpenActivePatient()
        {
            if (this.parent.ActivePatient != null)
            {
                this.parent.EnqueueG2OpenPatientDataRequest(this.parent.ActivePatient.PatientAisId);
            }
        }

        /// <summary>
        /// The view updates only when the parent then raises ActivePatientAbstract, which the
        /// handler maps to the name and the cancel button.
        /// </summary>
        public void ResetActivePatientName()
        {
            this.parent.ActivePatientAbstract = null;
        }

        public void SetActivePatient(AbstractPatient abPat)
        {
            this.parent.ActivePatientAbstract = abPat;
        }

        /// <summary>
        /// Does nothing; the dispatcher is not stored.
        /// </summary>
        internal void Init(Dispatcher dispatcher)
        {
        }

        internal void PopPatientSelection()
        {
            if (this.PopPatientSelectionEvent != null)
            {
                this.PopPatientSelectionEvent();
            }
        }

        /// <summary>
        /// Copies the delegate before the null check, then writes a trace line with the property
        /// name, this object's text and a round-trip timestamp before raising the event.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", name, this.ToString(), DateTime.Now.ToString("o"), ""));
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
