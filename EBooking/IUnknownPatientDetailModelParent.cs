/*
 * Owner of the detail view for an appointment with an unknown patient: AisType, modify mode, edit
 * form visibility, the selected appointment and a customization flag, plus saving the current
 * patient, queuing a G2 create request by appointment id and finding a patient id by patientRc.
 */
using System.ComponentModel;
namespace EBooking
{
    using System;
    using cz.valvivex.com.EBooking;

    public interface IUnknownPatientDetailModelParent : INotifyPropertyChanged
    {
        #region Public Properties

        string AisType
        {
            get;
        }

        Boolean IsModifyMode
        {
            get; 
        }

        Boolean IsPatientEditFormVisible { get; }

        Appointment SelectedApp
        {
            get; 
        }

        Boolean UnknownPatientCustomization { get; }

        #endregion

        #region Public Methods and Operators

        void EnqueueG2CreatePatientDataRequest(String appId);

        void SaveCurrentPatientToAis();

        string GetPatientIdByRc(string patientRc);

        #endregion
    }
}
