/*
 * Owner contract for the patient note view. It raises property changes and supplies the active
 * patient, ES panel state, left info panel item width, a nullable PatientNote flag and the data
 * manager. It also lets the view expand or collapse the note control and move focus back to the
 * calendar control.
 */
namespace EBooking
{
    using System;

    using cz.valvivex.com.EBooking;

    public interface IPatientNoteModelParent:System.ComponentModel.INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Gets the active patient.
        /// </summary>
        /// <value>
        /// The active patient.
        /// </value>
        Patient ActivePatient
        {
            get;
        }

        bool IsEsPanelOpen
        {
            get;
        }


        double LeftInfoPannelItemWidth
        {
            get;
        }

        /// <summary>
        /// Nullable, so views must handle null as a third state besides true and false.
        /// </summary>
        Boolean? PatientNote
        {
            get;
        }

        /// <summary>
        /// The only settable member here, so the note view itself can change the expanded state.
        /// </summary>
        bool PatientNoteControlExpanded
        {
            get;
            set;
        }

        IPatientNoteModelDataManager PatientNoteModelDataManager { get; }

        #endregion Public Properties

        #region Public Methods and Operators

        void FocusCalendarControl();

        #endregion Public Methods and Operators
    }
}
