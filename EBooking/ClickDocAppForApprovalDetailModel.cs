/*
 * Presents the request currently selected on the parent for approval. Init copies the patient
 * wrapper, activity, start time and calendar from the parent's SelectedApp into fields, and the
 * getters read those copies, falling back to empty strings. When the parent reports SelectedApp,
 * the copies are rebuilt and every shown field is announced again; IsModifyMode changes surface as
 * IsEnabled. Approval, rejection and patient actions are forwarded to the parent unchanged, and
 * reading MainOpacity starts a timer that fades the view in.
 */
using cz.valvivex.com.EBooking;
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;

namespace EBooking
{
    public class ClickDocAppForApprovalDetailModel : INotifyPropertyChanged, IDisposable
    {
        AppToPatientWrapper detailPresenter;
        string detailActivity;
        DateTime? detailBeginDateTime;
        Calendar detailCalendar;

        /// <summary>
        /// Starting value of the fade-in. Each 20 ms tick adds 0.02, so climbing from 0.2 to 1.0
        /// takes about 40 ticks, roughly 0.8 seconds.
        /// </summary>
        double mainOpacity = 0.2;
        System.Timers.Timer mainOpacityTimer;

        IClickDocAppForApprovalDetailModelParent parent;

        public event PropertyChangedEventHandler PropertyChanged;
     
        public ClickDocAppForApprovalDetailModel(IClickDocAppForApprovalDetailModelParent parent)
        {
            this.parent = parent;
            this.parent.PropertyChanged += parent_PropertyChanged;

            Init();
        }

        public bool IsEnabled
        {
            get
            {
                return this.parent.IsModifyMode;
            }
        }

        public double MainOpacity
        {
            get
            {
                // The first read starts the fade. Once a timer has stopped, the next read starts a
                // new one, which finds opacity already at 1.0 and stops on its first tick.
                if (mainOpacityTimer == null || !mainOpacityTimer.Enabled) {
                    mainOpacityTimer = new System.Timers.Timer(20);
                    mainOpacityTimer.Elapsed += mainOpacityTimer_Elapsed;
                    mainOpacityTimer.Enabled = true;
                }
                return mainOpacity;
            }
        }

        public string ForeName
        {
            get
            {
                if(detailPresenter != null)
                    return detailPresenter.ForeName;
                return string.Empty;
            }
            set
            {
                detailPresenter.ForeName = value;
            }
        }
        public string SureName
        {
            get
            {
                if(detailPresenter != null)
                    return detailPresenter.SureName;
                return string.Empty;
            }
            set
            {
                detailPresenter.SureName = value;
            }
        }
        public string Note
        {
            get
            {
                if (detailPresenter != null)
                    return detailPresenter.GetNoteWithFormatedDataByClickDoc();
                return string.Empty;
            }
            set
            {
                detailPresenter.Note = value;
            }
        }

        /// <summary>
        /// The flag lives on the parent, and setting an equal value does nothing. A real change
        /// announces DisplayNote again, because that property depends on the flag.
        /// </summary>
        public bool ViewNoteLightVersion {
            get { return this.parent.ViewNoteLightVersion; }
            set
            {
                if (this.parent.ViewNoteLightVersion != value) {
                    parent.ViewNoteLightVersion = value;

                    OnPropertyChanged("DisplayNote");

                }
            }
        }

        public bool AllowClickDocAppApproval {
            get { return !this.parent.ForbidClickDocAppApproval; }
        }

        public string DisplayNote
        {
            get
            {
                string displayNote = string.Empty;
                // The light version passes the full Note through GetNoteLightVersion; otherwise
                // the full text is shown.
                if (this.ViewNoteLightVersion == true) {
                    displayNote = GetNoteLightVersion(this.Note);
                } else {
                    displayNote = this.Note;
                }

                return displayNote;
            }
        }

        public string Rc
        {
            get
            {
                if(detailPresenter != null)
                    return detailPresenter.Rc;
                return string.Empty;
            }
            set
            {
                detailPresenter.Rc = value;
            }
        }

        public string Phone
        {
            get
            {
                if(detailPresenter != null)
                    return detailPresenter.Phone;
                return string.Empty;
            }
            set
            {
                detailPresenter.Phone = value;
            }
        }
        public string Email
        {
            get
            {
                if(detailPresenter != null)
                    return detailPresenter.Email;
                return string.Empty;
            }
            set
            {
                detailPresenter.Email = value;
            }
        }

        public string Activity
        {
            get
            {
                if(detailActivity != null)
                    return detailActivity;
                return string.Empty;
            }
            set
            {
            }
        }

        public string BeginDateTime
        {
            get
            {
                // Formatted with the current culture's default date and time pattern. The setters
                // of this property and its two read-only neighbours discard any value.
                if (detailBeginDateTime.HasValue) 
                    return detailBeginDateTime.Value.ToString();
                return string.Empty;
            }
            set
            {
            }
        }

        public string CalendarName
        {
            get
            {
                if (detailCalendar != null)
                    return detailCalendar.Name;
                return string.Empty;
            }
            set
            {
            }
        }


        public void Dispose()
        {
            // Removes the handler so the parent no longer references this model, then disposes any
            // timer that exists.
            parent.PropertyChanged -= parent_PropertyChanged;

            if(mainOpacityTimer != null) {
                mainOpacityTimer.Dispose();
                mainOpacityTimer = null;
            }
        }

        public void PatientOpenForCurrentClickDocAppForApproval(out string messageForDisplay)
        {
            // Forwards to the parent; the out message is whatever the parent sets.
            this.parent.PatientOpenForCurrentClickDocAppForApproval(out messageForDisplay);
        }

        public void PatientTakeForCurrentClickDocAppForApproval(out string messageForDisplay)
        {
            this.parent.PatientTakeForCurrentClickDocAppForApproval(out messageForDisplay);
        }

        public void AcceptCurrentClickDocAppForApproval()
        {
            this.parent.AcceptCurrentClickDocAppForApproval();
        }

        public void RejectCurrentClickDocAppForApproval(string reason)
        {
            this.parent.RejectCurrentClickDocAppForApproval(reason);
        }

        #region hidden

        private void Init()
        {
            // A null selection clears every copied field, so all getters return empty strings.
            if (this.parent.SelectedApp != null)
            {
                detailPresenter = new AppToPatientWrapper(this.parent.SelectedApp);
                detailActivity = this.parent.SelectedApp.Activity;
                detailBeginDateTime = this.parent.SelectedApp.BeginDateTime;
                detailCalendar = this.parent.GetSelectedAppCalendar();
            }
            else
            {
                detailPresenter = null;
                detailActivity = null;
                detailBeginDateTime = null;
                detailCalendar = null;
            }

            // Every displayed field is announced again, including DisplayNote, because a new
            // wrapper changes the note.
            OnPropertyChanged("ForeName");
            OnPropertyChanged("SureName");
            OnPropertyChanged("Note");
            OnPropertyChanged("DisplayNote");
            OnPropertyChanged("Rc");
            OnPropertyChanged("Phone");
            OnPropertyChanged("Email");
            OnPropertyChanged("Activity");
            OnPropertyChanged("BeginDateTime");
            OnPropertyChanged("CalendarName");
        }

        private void mainOpacityTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick that changes the value raises a MainOpacity change. Once the value reaches
            // 1.0 it is clamped there and the timer stops.
            bool wasBelowFull = mainOpacity < 1.0;
            if (mainOpacity < 1.0)
                mainOpacity += 0.02;

            if (mainOpacity >= 1.0) {
                mainOpacity = 1.0;
                mainOpacityTimer.Stop();
                if (wasBelowFull)
                    OnPropertyChanged("MainOpacity");
            } else {
                OnPropertyChanged("MainOpacity");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedApp and IsModifyMode matter; other parent notifications are ignored.
            if (e.PropertyName == "SelectedApp")
            {
                Init();
            }

            if(e.PropertyName == "IsModifyMode")
            {
                OnPropertyChanged("IsEnabled");
            }
        }

        private string GetNoteLightVersion(string appNote)
        {
            string result = string.Empty;

            // Removes carriage returns, splits on line feeds, drops every line that starts with
            // one of six fixed case-sensitive prefixes, and rejoins the rest with CRLF. For
            // example, "PACIENT: X\r\nPlease call\r\nemail: y" yields "Please call". If every line
            // is dropped, the result is an empty string.
            string[] lines = appNote.Replace("\r", string.Empty).Split(new char[] { '\n' });
            foreach (string line in lines) {
                if (!line.StartsWith("ClickDoc:") && !line.StartsWith("PACIENT:") && !line.StartsWith("telefon:") && !line.StartsWith("mobil:") && !line.StartsWith("email:") && !line.StartsWith("rc:")) {
                    result += (result.Length == 0 ? string.Empty : "\r\n") + line;
                }
            }

            return result;
        }

        #endregion // hidden
    }
}
