/*
 * Presents the selected appointment's patient details for editing by wrapping the appointment
 * twice in AppToPatientWrapper. One copy takes edits through the property setters, the other keeps
 * the starting values, and IsModified compares their ToString text. The model follows its parent's
 * PropertyChanged. A new SelectedApp rebuilds both wrappers and re-raises every field, and
 * IsModifyMode maps to IsEnabled. IsPatientEditFormVisible re-raises itself and MainOpacity, whose
 * getter starts a fade-in timer. Dispose unsubscribes from the parent and disposes the timer.
 */
using System;
using System.ComponentModel;
using cz.valvivex.com.EBooking;
using System.Timers;

namespace EBooking
{
    public class UnknownPatientDetailModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The copy that receives edits. It is null when the parent has no selected appointment,
        /// and the getters then return empty strings.
        /// </summary>
        private AppToPatientWrapper detailPresenter;

        /// <summary>
        /// Built from the same appointment and used only as the baseline for IsModified.
        /// </summary>
        private AppToPatientWrapper detailPresenterOriginal;

        /// <summary>
        /// Starts at 0.2 and is raised toward 1 by the timer.
        /// </summary>
        private double mainOpacity = 0.2;

        private Timer mainOpacityTimer;

        private IUnknownPatientDetailModelParent parent;
        /// <summary>
        /// Subscribes to the parent before Init, so later SelectedApp changes rebuild the wrappers;
        /// Dispose must run to remove this handler from the parent.
        /// </summary>
        public UnknownPatientDetailModel(IUnknownPatientDetailModelParent parent)
        {
            this.parent = parent;
            parent.PropertyChanged += parent_PropertyChanged;
			var app = this.parent.SelectedApp; // should init model no matter for complex properties bindings to model 
            Init();
        }

        public string Email
        {
            get
            {
                if (this.detailPresenter != null)
                {

                    return this.detailPresenter.Email;
                }
                return string.Empty;
            }

            // Setters write straight into the edited wrapper without raising PropertyChanged;
            // IsModified sees the change the next time it is read.
            set
            {
                this.detailPresenter.Email = value;

            }
        }

        public string ForeName
        {
            get
            {
                if (this.detailPresenter != null)
                {

                    return this.detailPresenter.ForeName;
                }
                return string.Empty;
            }

            set
            {
                this.detailPresenter.ForeName = value;
            }
        }

        public string InsuranceCode
        {
            get
            {
                if (this.detailPresenter != null)
                {

                    return this.detailPresenter.InsuranceCode;
                }
                return string.Empty;
            }

            set
            {
                this.detailPresenter.InsuranceCode = value;
            }
        }

        /// <summary>
        /// True only for one exact, case-sensitive AisType value.
        /// </summary>
        public bool IsAddPatientToAisSuportedByAis
        {
            get
            {
                var result = false;
                if (parent.AisType == "PCDOKTOR")
                {
                    result = true;
                }
                return result;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.parent.IsModifyMode;
            }
        }

        /// <summary>
        /// Compares text forms, so any difference that ToString includes counts as a change; false
        /// when no appointment is selected.
        /// </summary>
        public bool IsModified
        {
            get
            {
                bool result = false;
                if ((this.detailPresenter != null) && (this.detailPresenterOriginal != null))
                {
                    var currPatStr = detailPresenter.ToString();
                    var origPatStr = detailPresenterOriginal.ToString();
                    if (currPatStr != origPatStr)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        public bool IsPatientEditFormVisible
        {
            get
            {
                return this.parent.IsPatientEditFormVisible;
            }
        }
        /// <summary>
        /// Reading this while the edit form is visible and no timer is running starts a 20 ms
        /// timer. Each tick raises MainOpacity again, so the binding keeps re-reading it while the
        /// fade runs without starting another timer.
        /// </summary>
        public double MainOpacity
        {
            get
            {
                if (mainOpacityTimer == null || !(mainOpacityTimer.Enabled))
                {
                    if (IsPatientEditFormVisible)
                    {
                        mainOpacityTimer = new Timer(20);
                        mainOpacityTimer.Elapsed += mainOpacityTimer_Elapsed;
                        mainOpacityTimer.Enabled = true;
                    }
                }
                return mainOpacity;
            }
        }

        public string Note
        {
            get
            {
                if (this.detailPresenter != null)
                {

                    return this.detailPresenter.Note;
                }
                return string.Empty;
            }

            set
            {
                this.detailPresenter.Note = value;
            }
        }

        public string Phone
        {
            get
            {
                if (this.detailPresenter != null)
                {

                    return this.detailPresenter.Phone;
                }
                return string.Empty;
            }

            set
            {
                this.detailPresenter.Phone = value;
            }
        }

        public string Rc
        {
            get
            {
                if (this.detailPresenter != null)
                {

                    return detailPresenter.Rc;
                }
                return string.Empty;
            }

            set
            {
                this.detailPresenter.Rc = value;
            }
        }

        /// <summary>
        /// False when nothing is selected; otherwise true only for appointments whose Source is
        /// ClickDoc.
        /// </summary>
        public bool SelectedAppFromClickDoc
        {
            get
            {
                bool result = false;
                if (parent.SelectedApp != null)
                {
                    result = parent.SelectedApp.Source == AppointmentSource.ClickDoc;
                }
                return result;
            }
        }

        public string SureName
        {
            get
            {
                if (this.detailPresenter != null)
                {

                    return this.detailPresenter.SureName;
                }
                return string.Empty;
            }

            set
            {
                this.detailPresenter.SureName = value;
            }
        }

        public bool UnknownPatientCustomization
        {
            get
            {
                return this.parent.UnknownPatientCustomization;
            }
        }

        public void Dispose()
        {
            this.parent.PropertyChanged -= parent_PropertyChanged;
            if (mainOpacityTimer != null)
            {
                mainOpacityTimer.Dispose();
                mainOpacityTimer = null;
            }
        }

        /// <summary>
        /// Both formatted-note methods return an empty string when no appointment is selected.
        /// </summary>
        public string GetNoteWithFormatedData()
        {
            string result = string.Empty;
            if (this.detailPresenter != null)
            {

                result = this.detailPresenter.GetNoteWithFormatedData();
            }
            return result;
        }
        public string GetNoteWithFormatedDataByClickDoc()
        {
            string result = string.Empty;
            if (this.detailPresenter != null)
            {

                result = this.detailPresenter.GetNoteWithFormatedDataByClickDoc();
            }
            return result;
        }
        public void SaveNewPatientToAis()
        {
            this.parent.SaveCurrentPatientToAis();
        }

        public string GetPatientIdByRc(string patientRc)
        {
			return this.parent.GetPatientIdByRc(patientRc);
         }

        /// <summary>
        /// Swaps the two names on the edited wrapper and raises both notifications itself, since
        /// the setters raise none.
        /// </summary>
        public void SwapNames()
        {
            var sn = this.detailPresenter.ForeName;
            this.detailPresenter.ForeName = this.detailPresenter.SureName;
            this.detailPresenter.SureName = sn;
            OnPropertyChanged("ForeName");
            OnPropertyChanged("SureName");
        }

        /// <summary>
        /// Builds the edited wrapper and the baseline wrapper from the current appointment, or
        /// clears both when there is none. It then raises every editable field, so bindings re-read
        /// from the new wrappers or fall back to empty strings.
        /// </summary>
        private void Init()
        {
            if (this.parent.SelectedApp != null)
            {
                this.detailPresenter = new AppToPatientWrapper(this.parent.SelectedApp);
                this.detailPresenterOriginal = new AppToPatientWrapper(this.parent.SelectedApp);
            }
            else
            {
                this.detailPresenter = null;
                this.detailPresenterOriginal = null;
            }
            OnPropertyChanged("ForeName");
            OnPropertyChanged("SureName");
            OnPropertyChanged("Note");
            OnPropertyChanged("Rc");
            OnPropertyChanged("Phone");
            OnPropertyChanged("Email");
            OnPropertyChanged("InsuranceCode");
        }

        /// <summary>
        /// Adds 0.02 per tick. From 0.2 that takes about 40 ticks, roughly 0.8 s at 20 ms each.
        /// Once the value reaches 1 it is pinned to 1 and the timer stops.
        /// </summary>
        void mainOpacityTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (mainOpacity < 1)
            {
                mainOpacity += 0.02;
            }
            if (mainOpacity >= 1)
            {
                mainOpacity = 1;
                mainOpacityTimer.Stop();
                return;
            }
            this.OnPropertyChanged("MainOpacity");

        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Relays only three parent properties; other parent changes are ignored.
        /// </summary>
        void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedApp")
            {
                Init();
            }
            if (e.PropertyName == "IsModifyMode")
            {
                OnPropertyChanged("IsEnabled");
            }
            if (e.PropertyName == "IsPatientEditFormVisible")
            {
                OnPropertyChanged("IsPatientEditFormVisible");
                OnPropertyChanged("MainOpacity");
            }
        }
    }
}
