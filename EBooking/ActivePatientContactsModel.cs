/*
 * Keeps the contact list shown for the active patient and lets the view send an email or SMS to
 * one of those contacts. A change of the parent's ActivePatientAbstract rebuilds the list.
 * Contacts already held on a real patient are used at once; otherwise the parsed PatientAisId is
 * pushed into a subject. Init wires that subject through a 300 ms throttle and a lookup on the
 * parent, and each result comes back on the dispatcher, where it replaces the list only if it
 * still matches the last requested id. Init must run before the first patient change, because a
 * Subject does not replay values pushed before it is subscribed.
 */
using valvivex.lib;
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace EBooking
{
    public class ActivePatientContactsModel : INotifyPropertyChanged, IActivePatientContactsItemModelParent, IDisposable
    {
        /// <summary>
        /// Patient whose contacts are shown, passed to the parent's send methods; null until
        /// contacts are loaded for the current selection.
        /// </summary>
        private Patient currentPat;
        private Dispatcher dispatcher;
        private IDisposable getPatientInfoSubscription;
        private Subject<int> getPatientInfoRequest = new Subject<int>();
        private ActivePatientContactsItemModel mouseHoverItemModel;
        private IActivePatientContactsModelParent parent;
        private bool patientHasContacts;
        /// <summary>
        /// Id of the last lookup sent. A result for any other id is ignored, and the field is
        /// cleared on every patient change so a late result for the previous patient cannot fill
        /// the list.
        /// </summary>
        private int? requestedPatientAisId;

        /// <summary>
        /// Kept in a field so Dispose can detach the same delegate from the parent; a new lambda
        /// would not match it.
        /// </summary>
        private readonly PropertyChangedEventHandler propertyChangedHandler;

        public ActivePatientContactsModel(IActivePatientContactsModelParent parent)
        {
            this.parent = parent;

            // Translates parent property names into this model's notifications, so bindings on
            // IsExpanded and LeftInfoPannelItemWidth refresh when the parent's values change.
            this.propertyChangedHandler = (sender, prop) =>
            {
                switch (prop.PropertyName)
                {
                    case "LeftInfoPannelItemWidth":
                        this.onPropertyChanged("LeftInfoPannelItemWidth");
                        break;

                    case "ActivePatientAbstract":
                        this.activePatientAbstractChanged();
                        break;

                    case "ActivePatientContactsExpanded":
                        this.onPropertyChanged("IsExpanded");
                        break;

                    default:
                        break;
                }
            };
            this.parent.PropertyChanged += this.propertyChangedHandler;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backed by the parent's ActivePatientContactsExpanded and reads true when there is no
        /// parent. The setter raises no event of its own; the refresh relies on the parent's
        /// notification, which the handler maps to IsExpanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                var isExpanded = true;
                if (this.parent != null)
                {
                    isExpanded = this.parent.ActivePatientContactsExpanded;
                }
                return isExpanded;
            }
            set
            {
                if (this.parent != null)
                {
                    this.parent.ActivePatientContactsExpanded = value;
                }
            }
        }

        /// <summary>
        /// True only while a contact list is loaded for the current patient.
        /// </summary>
        public bool IsUserControlVisible
        {
            get
            {
                var b = false;
                if (this.patientHasContacts)
                {
                    b = true;
                }
                return b;
            }
        }

        public double LeftInfoPannelItemWidth
        {
            get
            {
                return this.parent.LeftInfoPannelItemWidth;
            }
        }

        public ActivePatientContactsItemModel MouseHoverItemModel
        {
            get
            {
                return this.mouseHoverItemModel;
            }
            set
            {
                this.mouseHoverItemModel = value;
                this.onPropertyChanged("MouseHoverItemModel");
            }
        }

        /// <summary>
        /// Within this class the array is only replaced as a whole, after the old items have been
        /// disposed.
        /// </summary>
        public ActivePatientContactsItemModel[] PatientContacts { get; set; }

        /// <summary>
        /// Detaches from the parent, ends the lookup subscription so no late result arrives, and
        /// disposes the item models.
        /// </summary>
        public void Dispose()
        {
            this.parent.PropertyChanged -= this.propertyChangedHandler;

            if (this.getPatientInfoSubscription != null)
            {
                this.getPatientInfoSubscription.Dispose();
                this.getPatientInfoSubscription = null;
            }

            if (this.PatientContacts != null)
            {
                foreach (var vm in this.PatientContacts)
                {
                    if (vm != null)
                    {
                        vm.Dispose();
                    }
                }
            }
        }

        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;

            // Throttle passes only the last id after 300 ms without a new one, and Switch drops a
            // lookup still in flight when a newer one starts. Each result is paired with the id
            // that produced it, so the handler can compare it against requestedPatientAisId.
            this.getPatientInfoSubscription = this.getPatientInfoRequest
                .Throttle(TimeSpan.FromMilliseconds(300))
                .Select(x => this.parent.GetPatientInfoObservable(x).Select(p => Tuple.Create(x, p))).Switch()
                .ObserveOn(dispatcher)
                .Subscribe(result =>
                {
                    var patient = result.Item2;
                    // A result is applied only when it matches the current request and carries at
                    // least one contact; otherwise the empty list set on the patient change stays.
                    if (this.requestedPatientAisId == result.Item1 && patient != null && patient.Contacts != null && patient.Contacts.Count > 0)
                    {
                        this.loadItemModels(patient.Contacts);
                        this.patientHasContacts = true;
                        this.currentPat = patient;
                        this.onPropertyChanged("PatientContacts");
                        this.onPropertyChanged("IsUserControlVisible");
                    }
                },
                (ex) =>
                {
                    ValvivexContainer.FailException(ex, " getPatientInfo");
                });
        }

        /// <summary>
        /// Both send methods pass currentPat, which is null until contacts are loaded for the
        /// current selection.
        /// </summary>
        public void SendEmail(string emailAddress)
        {
            this.parent.SendEmailByEmail(this.currentPat, emailAddress);
        }

        public void SendSms(string phoneNumber)
        {
            this.parent.SendSmsByNumber(this.currentPat, phoneNumber);
        }

        /// <summary>
        /// Resets all state first, so a previous patient's contacts are not left visible. It then
        /// either loads cached contacts at once or requests them by id.
        /// </summary>
        private void activePatientAbstractChanged()
        {
            this.patientHasContacts = false;
            this.currentPat = null;
            this.requestedPatientAisId = null;
            if (this.PatientContacts != null)
            {
                foreach (var vm in this.PatientContacts)
                {
                    if (vm != null)
                    {
                        vm.Dispose();
                    }
                }
            }
            this.PatientContacts = new ActivePatientContactsItemModel[0];

            // Contacts already present on a real patient are used directly, with no lookup.
            if (this.parent.ActivePatientAbstract != null && this.parent.ActivePatientAbstract.PatientType == AbstractPatient.AbstractPatientType.Real
                && this.parent.ActivePatientAbstract.PatientReal.Contacts != null && this.parent.ActivePatientAbstract.PatientReal.Contacts.Count > 0)
            {
                this.currentPat = this.parent.ActivePatientAbstract.PatientReal;
                this.loadItemModels(this.parent.ActivePatientAbstract.PatientReal.Contacts);
                this.patientHasContacts = true;
            }
            // pokud nejsou prislusne info nacachovany v objektu pacienta, a je mozne dohledat pacienta v AISu, tak dotahnout info o pacientovi.
            else if (this.parent.ActivePatientAbstract != null && this.parent.ActivePatientAbstract.PatientType == AbstractPatient.AbstractPatientType.Real)
            {
                int patientAisId = 0;
                // An id that is missing or not a whole number produces no request, so the control
                // stays hidden.
                if (int.TryParse(this.parent.ActivePatientAbstract.PatientReal.PatientAisId, out patientAisId))
                {
                    this.requestedPatientAisId = patientAisId;
                    this.getPatientInfoRequest.OnNext(patientAisId);
                }
            }
            // Raised on every path so the view drops the old list even when the new patient has no
            // contacts yet.
            this.onPropertyChanged("PatientContacts");
            this.onPropertyChanged("IsUserControlVisible");
        }

        /// <summary>
        /// Maps each contact to an item model holding its value and type, with this model as
        /// parent, then disposes the old items and swaps in the new array. The Select is lazy, so
        /// the new items are only created by ToArray, after the old ones are disposed.
        /// </summary>
        private void loadItemModels(System.Collections.Generic.List<cz.valvivex.com.EBooking.Contact> contacts)
        {
            System.Collections.Generic.IEnumerable<ActivePatientContactsItemModel> models =
            contacts.Select(x => new ActivePatientContactsItemModel(this)
            {
                Value = x.ContactValue,
                Type = x.Type,
            });

            if (this.PatientContacts != null)
            {
                foreach (var vm in this.PatientContacts)
                {
                    if (vm != null)
                    {
                        vm.Dispose();
                    }
                }
            }
            this.PatientContacts = models.ToArray();
            this.onPropertyChanged("PatientContacts");
        }

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// check and the call cannot lead to a call on null.
        /// </summary>
        private void onPropertyChanged(string prop)
        {
            var eh = this.PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
