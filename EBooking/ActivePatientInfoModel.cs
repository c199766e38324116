/*
 * Builds the text shown in the active patient's information panel: age, RC and ZP, last visit,
 * finances, preventions, allergy and notes. Each has an Enabled flag, and several also have a
 * tooltip variant. When the parent's ActivePatientAbstract changes, the basic fields come from the
 * real patient at once, and a request for all its detail data is pushed into a subject. Init sets
 * up the pipeline that throttles those requests and calls the parent's GetPatientsInfo2Observable.
 * On the dispatcher it stores the single returned PaciCrate and raises change notifications for
 * every displayed property. All getters compute their text on each read from currentPat and
 * currentPaciCrate, so only the notifications have to follow a change of those two.
 */
using valvivex.lib;
using cz.valvivex.com.EBooking;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace EBooking
{
    public class ActivePatientInfoModel : INotifyPropertyChanged, IDisposable
    {
        private Dispatcher dispatcher;
        private IDisposable getPatientsInfo2Subscription;
        /// <summary>
        /// Requests arrive here from ActivePatientAbstractChanged; nothing is delivered before Init
        /// subscribes, as a Subject keeps no history.
        /// </summary>
        private Subject<getPatientsInfoRequest> getPatientsInfo2Request = new Subject<getPatientsInfoRequest>();
        private IActivePatientInfoModelParent parent;
        /// <summary>
        /// Set for any real patient even before detail data arrives, so the panel shows as soon as
        /// a patient is selected.
        /// </summary>
        private bool realPatientSelected;

        private readonly PropertyChangedEventHandler propertyChangedHandler;

        public ActivePatientInfoModel(IActivePatientInfoModelParent parent)
        {
            this.parent = parent;

            // Maps parent notifications onto this model; the width notification is forwarded under
            // the same name.
            this.propertyChangedHandler = (sender, prop) =>
            {
                switch (prop.PropertyName)
                {
                    case "LeftInfoPannelItemWidth":
                        onPropertyChanged(prop.PropertyName);
                        break;

                    case "ActivePatientInfoExpanded":
                        onPropertyChanged("IsExpanded");
                        break;
                    case "ActivePatientAbstract":
                        ActivePatientAbstractChanged();
                        break;
                }
            };
            this.parent.PropertyChanged += this.propertyChangedHandler;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bound to the parent's ActivePatientInfoExpanded; reads as expanded when no parent is
        /// set.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                var isExpanded = true;
                if (this.parent != null)
                {
                    isExpanded = this.parent.ActivePatientInfoExpanded;
                }
                return isExpanded;
            }
            set
            {
                if (this.parent != null)
                {
                    this.parent.ActivePatientInfoExpanded = value;
                }
            }
        }

        public bool IsUserControlVisible
        {
            get
            {
                var b = false;
                if (this.realPatientSelected)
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

        /// <summary>
        /// Empty unless a birthday is set and is not DateTime.MinValue, which the code treats as no
        /// date. The age text is the string form of a VekObj after Calculate from the birthday to
        /// the current time.
        /// </summary>
        public string PatientAge
        {
            get
            {
                var patientAge = string.Empty;
                if (this.currentPat != null && this.currentPat.Birthday.HasValue
                    && this.currentPat.Birthday.Value != DateTime.MinValue)
                {
                    var vk = new VekObj();
                    vk.Calculate(this.currentPat.Birthday.Value, DateTime.Now);
                    patientAge = String.Format("Věk: {0}", vk);
                }
                return patientAge;
            }
        }

        /// <summary>
        /// Allergy text from the crate's note, with a label line in front; empty when the crate,
        /// the note or the text is missing.
        /// </summary>
        [Bindable(true)]
        public string PatientAlergy
        {
            get
            {
                var str = string.Empty;

                if (this.currentPaciCrate != null && this.currentPaciCrate.Note != null
                 && !string.IsNullOrEmpty(this.currentPaciCrate.Note.Alergy))
                {
                    str = string.Format("Alergie: \n{0}", this.currentPaciCrate.Note.Alergy);
                }

                return str;
            }
        }

        /// <summary>
        /// Derived by reading PatientAlergy, so it has to be notified together with it, as
        /// notifyAllChanged does. The other Enabled properties follow the same rule.
        /// </summary>
        [Bindable(true)]
        public bool PatientAlergyEnabled
        {
            get
            {
                var enabled = false;
                if (!string.IsNullOrEmpty(this.PatientAlergy))
                {
                    enabled = true;
                }
                return enabled;
            }
        }

        /// <summary>
        /// Produces the same text as PatientAlergy under a separate binding name.
        /// </summary>
        public string PatientAlergyToolTip
        {
            get
            {
                var str = string.Empty;

                if (this.currentPaciCrate != null && this.currentPaciCrate.Note != null && !string.IsNullOrEmpty(this.currentPaciCrate.Note.Alergy))
                {
                    str = string.Format("Alergie: \n{0}", this.currentPaciCrate.Note.Alergy);
                }

                return str;
            }
        }

        /// <summary>
        /// Empty when Finances is missing or both Income and Saldo are zero. Otherwise it gives a
        /// header line plus one line for each non-zero amount, with group separators and two
        /// decimals from the current culture. For example, Income 1234.5 and Saldo 0 give the
        /// header and one Income line showing 1,234.50 under an English culture.
        /// </summary>
        public string PatientFinances
        {
            get
            {
                var str = string.Empty;
                if (this.currentPaciCrate != null && this.currentPaciCrate.Finances != null)
                {
                    var finances = this.currentPaciCrate.Finances;
                    if (finances.Income != 0 || finances.Saldo != 0)
                    {
                        str = "Finance:";
                        if (finances.Income != 0)
                        {
                            str = string.Format("{0}\nPřijmy: {1:0,0.00} Kč", str, finances.Income);
                        }
                        if (finances.Saldo != 0)
                        {
                            str = string.Format("{0}\nSaldo:  {1:0,0.00} Kč", str, finances.Saldo);
                        }
                    }
                }
                return str;
            }
        }

        /// <summary>
        /// True exactly when PatientFinances yields text, that is when a Finances object exists and
        /// at least one amount is non-zero.
        /// </summary>
        public bool PatientFinancesEnabled
        {
            get
            {
                var enabled = false;
                if (!string.IsNullOrEmpty(this.PatientFinances))
                {
                    enabled = true;
                }
                return enabled;
            }
        }

        /// <summary>
        /// A non-null Preventions list yields at least the header line even when it is empty, so
        /// PatientLastPrevetionsEnabled is then true. Entries are listed newest first. Entries with
        /// a null Code are skipped, and a MinValue date prints as nothing after the dash.
        /// </summary>
        public string PatientLastPrevetions
        {
            get
            {
                var str = string.Empty;

                if (this.currentPaciCrate != null && this.currentPaciCrate.Preventions != null)
                {
                    str = "Poslední prevence:";

                    foreach (PaciPrevention prevention in this.currentPaciCrate.Preventions.OrderByDescending(x => x.Date))
                    {
                        string date = string.Empty;
                        if (prevention.Date != DateTime.MinValue)
                        {
                            date = prevention.Date.ToString("d. M. yyyy");
                        }
                        if (prevention.Code!=null)
                        {
                            str = string.Format("{0}\n{1} - {2}", str, prevention.Code, date);
                        }

                    }
                }

                return str;
            }
        }

        public bool PatientLastPrevetionsEnabled
        {
            get
            {
                var enabled = false;
                if (!string.IsNullOrEmpty(this.PatientLastPrevetions))
                {
                    enabled = true;
                }
                return enabled;
            }
        }

        /// <summary>
        /// Unlike PatientLastPrevetions, entries keep the list's own order. Each line shows the
        /// date, then the code, then the prevention Name after the dash.
        /// </summary>
        public string PatientLastPrevetionsToolTip
        {
            get
            {
                var str = string.Empty;

                if (this.currentPaciCrate != null && this.currentPaciCrate.Preventions != null)
                {
                    str = "Poslední prevence:";

                    foreach (PaciPrevention prevention in this.currentPaciCrate.Preventions)
                    {
                        if (prevention.Code != null)
                        {
                            string date = string.Empty;
                            if (prevention.Date != DateTime.MinValue)
                            {
                                date = prevention.Date.ToString("d. M. yyyy");
                            }
                            str = string.Format("{0}\n{2} {1} - {3}", str, prevention.Code, date, prevention.Name);
                        }

                    }
                }

                return str;
            }
        }

        /// <summary>
        /// Header with the visit date and the physician. A diagnosis line is added only when the
        /// report has a diagnose code, and the procedure codes, joined by commas, only in that case
        /// too.
        /// </summary>
        public string PatientLastVisit
        {
            get
            {
                var str = string.Empty;

                if (this.currentPaciCrate != null && this.currentPaciCrate.LastVisit != null)
                {
                    var visit = this.currentPaciCrate.LastVisit;
                    str = string.Format("Poslední návštěva: {0:d. M. yyyy} \n{1} ", visit.Date, visit.PhysicianName);

                    if (visit.Report != null && !string.IsNullOrEmpty(visit.Report.DiagnoseCode))
                    {
                        str = string.Format("{0}\nDiagnóza: {1} ", str, visit.Report.DiagnoseCode);

                        if (visit.Report.ReportRows != null && visit.Report.ReportRows.Count > 0)
                        {
                            str = string.Format("{0}\nVýkony: {1}", str, string.Join(", ", visit.Report.ReportRows.Select(x => x.ProcedureCode).ToArray()));
                        }
                    }
                }

                return str;
            }
        }

        public bool PatientLastVisitEnabled
        {
            get
            {
                var enabled = false;
                if (!string.IsNullOrEmpty(this.PatientLastVisit))
                {
                    enabled = true;
                }
                return enabled;
            }
        }

        /// <summary>
        /// Longer form of PatientLastVisit. The diagnosis line adds DiagnoseCodeName, and each
        /// report row gets its own line with its diagnosis, procedure code and procedure name
        /// instead of a comma list.
        /// </summary>
        public string PatientLastVisitToolTip
        {
            get
            {
                var str = string.Empty;

                if (this.currentPaciCrate != null && this.currentPaciCrate.LastVisit != null)
                {
                    var visit = this.currentPaciCrate.LastVisit;
                    str = string.Format("Poslední návštěva: {0:d. M. yyyy}  {1}", visit.Date, visit.PhysicianName);

                    if (visit.Report != null && !string.IsNullOrEmpty(visit.Report.DiagnoseCode))
                    {
                        str = string.Format("{0}\nDiagnóza: {1} {2}", str, visit.Report.DiagnoseCode, visit.Report.DiagnoseCodeName);

                        if (visit.Report.ReportRows != null && visit.Report.ReportRows.Count > 0)
                        {
                            str = string.Format("{0}\n{1}", str, string.Join("\n", visit.Report.ReportRows.Select(x => string.Format("Dg: {0} Výkon: {1} {2} ", x.DiagnoseCode, x.ProcedureCode, x.ProcedureName)).ToArray()));
                        }
                    }
                }

                return str;
            }
        }

        /// <summary>
        /// Note text with a label line; empty when the crate, the note or the text is missing.
        /// PatientNotesToolTip builds the same text.
        /// </summary>
        public string PatientNotes
        {
            get
            {
                var str = string.Empty;

                if (this.currentPaciCrate != null && this.currentPaciCrate.Note != null && !string.IsNullOrEmpty(this.currentPaciCrate.Note.Note))
                {
                    str = string.Format("Poznámky:\n{0}", this.currentPaciCrate.Note.Note);
                }

                return str;
            }
        }

        public bool PatientNotesEnabled
        {
            get
            {
                var enabled = false;
                if (!string.IsNullOrEmpty(this.PatientNotes))
                {
                    enabled = true;
                }
                return enabled;
            }
        }

        public string PatientNotesToolTip
        {
            get
            {
                var str = string.Empty;

                if (this.currentPaciCrate != null && this.currentPaciCrate.Note != null && !string.IsNullOrEmpty(this.currentPaciCrate.Note.Note))
                {
                    str = string.Format("Poznámky:\n{0}", this.currentPaciCrate.Note.Note);
                }

                return str;
            }
        }

        /// <summary>
        /// Always returns text, with a question mark for a missing value. With Rc 123 and no ZP the
        /// mark is appended straight to the Rc, giving "RČ: 123?". With no Rc and ZP 111 it gives
        /// "RČ: ?, ZP: 111".
        /// </summary>
        public string PatientRCandZP
        {
            get
            {
                var zpAndRc = this.currentPat != null && !string.IsNullOrEmpty(this.currentPat.Rc) ? this.currentPat.Rc : "?";
                if (this.currentPat != null && !string.IsNullOrEmpty(this.currentPat.ZP))
                {
                    zpAndRc += String.Format(", ZP: {0}", this.currentPat.ZP);
                }
                else
                {
                    zpAndRc += "?";
                }
                return String.Format("RČ: {0}", zpAndRc);
            }
        }

        /// <summary>
        /// Detail data from the last accepted lookup; null until it arrives and again after every
        /// patient change.
        /// </summary>
        private PaciCrate currentPaciCrate { get; set; }
        /// <summary>
        /// Source of age and RC/ZP. It is set at once from the selection and replaced by the
        /// lookup's patient when that arrives.
        /// </summary>
        private Patient currentPat { get; set; }

        /// <summary>
        /// Detaches from the parent and ends the lookup subscription, so no result arrives after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            this.parent.PropertyChanged -= this.propertyChangedHandler;

            if (this.getPatientsInfo2Subscription != null)
            {
                this.getPatientsInfo2Subscription.Dispose();
                this.getPatientsInfo2Subscription = null;
            }
        }

        public void Init(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;

            // Throttle keeps only the last request after 300 ms of quiet, and Switch drops a
            // lookup still running when a newer one starts. Each lookup goes through
            // logAndSkipFailure, so a failing call is reported and yields nothing instead of
            // ending the whole pipeline.
            this.getPatientsInfo2Subscription = this.getPatientsInfo2Request
                .Throttle(TimeSpan.FromMilliseconds(300))
                .Select(x => this.logAndSkipFailure(this.parent.GetPatientsInfo2Observable(x.PacIds, x.DataRequest))).Switch()
                .ObserveOn(dispatcher)
                .Subscribe(paciCrates =>
                {
                    // Only a reply with exactly one crate that has a patient is applied; any other
                    // reply leaves the fields as they were set on the patient change.
                    if (paciCrates != null && paciCrates.Length == 1)
                    {
                        var patient = paciCrates[0].Patient;
                        if (patient != null)
                        {
                            this.currentPaciCrate = paciCrates[0];
                            this.currentPat = patient;
                            this.notifyAllChanged();
                        }
                    }
                },
                (ex) =>
                {
                    ValvivexContainer.FailException(ex, " getPatientsInfo2");
                });
        }

        /// <summary>
        /// Catch reports an error from one lookup and replaces it with an empty sequence, so Switch
        /// keeps serving later requests. The error handler in Init then sees only failures outside
        /// the lookups.
        /// </summary>
        private IObservable<T> logAndSkipFailure<T>(IObservable<T> source)
        {
            return source.Catch((Exception ex) =>
            {
                ValvivexContainer.FailException(ex, " getPatientsInfo2");
                return Observable.Empty<T>();
            });
        }

        /// <summary>
        /// Clears both data sources first, so the previous patient's details are not shown under
        /// the new one. It then sets currentPat at once and requests full detail data when the
        /// PatientAisId parses as an int.
        /// </summary>
        private void ActivePatientAbstractChanged()
        {
            this.realPatientSelected = false;
            this.currentPat = null;
            this.currentPaciCrate = null;

            if (this.parent.ActivePatientAbstract != null && this.parent.ActivePatientAbstract.PatientType == AbstractPatient.AbstractPatientType.Real)
            {
                this.currentPat = this.parent.ActivePatientAbstract.PatientReal;
                this.realPatientSelected = true;

                // An id that does not parse leaves only the basic fields from PatientReal; the
                // detail texts stay empty.
                int patientAisId = 0;
                if (int.TryParse(this.parent.ActivePatientAbstract.PatientReal.PatientAisId, out patientAisId))
                {
                    getPatientsInfo2Request.OnNext(new getPatientsInfoRequest
                    {
                        PacIds = new[] { patientAisId },
                        DataRequest = PaciInfoDataRequestConstants.GetAllPaciInfoDataRequsts()
                    });
                }
            }
            // Runs on every path, including when no patient is selected, so the view clears right
            // away.
            this.notifyAllChanged();
        }

        /// <summary>
        /// Every computed property must be listed here, since none has a setter that would notify
        /// on its own. An Enabled or ToolTip property left out would keep a stale value in the
        /// view.
        /// </summary>
        private void notifyAllChanged()
        {
            this.onPropertyChanged("PatientAge");
            this.onPropertyChanged("PatientRCandZP");
            this.onPropertyChanged("IsUserControlVisible");

            this.onPropertyChanged("PatientLastVisit");
            this.onPropertyChanged("PatientFinances");
            this.onPropertyChanged("PatientLastPrevetions");
            this.onPropertyChanged("PatientAlergy");
            this.onPropertyChanged("PatientNotes");

            this.onPropertyChanged("PatientAlergyEnabled");
            this.onPropertyChanged("PatientNotesEnabled");
            this.onPropertyChanged("PatientFinancesEnabled");
            this.onPropertyChanged("PatientLastPrevetionsEnabled");
            this.onPropertyChanged("PatientLastVisitEnabled");

            this.onPropertyChanged("PatientLastVisitToolTip");
            this.onPropertyChanged("PatientLastPrevetionsToolTip");
            this.onPropertyChanged("PatientAlergyToolTip");
            this.onPropertyChanged("PatientNotesToolTip");
        }

        private void onPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }

    /// <summary>
    /// Carries one lookup through the subject: the patient ids and the data request strings, filled
    /// here from PaciInfoDataRequestConstants.GetAllPaciInfoDataRequsts.
    /// </summary>
    internal class getPatientsInfoRequest
    {
        public string[] DataRequest { get; set; }
        public int[] PacIds { get; set; }
    }
}
