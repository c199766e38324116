/*
 * The panel parent supplies the active patient, width, expanded state, an observable patient
 * lookup by id, and email or SMS sending for a given patient; the item parent tracks the hovered
 * item and sends to an address alone.
 */
namespace EBooking
{
    using System;
    using System.ComponentModel;

    using cz.valvivex.com.EBooking;

    /// <summary> Active patient info model parent interface</summary>
    public interface IActivePatientContactsModelParent: INotifyPropertyChanged
    {
        AbstractPatient ActivePatientAbstract { get; }

        bool ActivePatientContactsExpanded { get; set; }

        double LeftInfoPannelItemWidth { get; }

        IObservable<Patient> GetPatientInfoObservable(int patientId);

        void SendEmailByEmail(Patient pat, string emailAddress);

        void SendSmsByNumber(Patient pat, string phoneNumber);
    }

    public interface IActivePatientContactsItemModelParent : INotifyPropertyChanged
    {
        ActivePatientContactsItemModel MouseHoverItemModel { get; set; }

        void SendEmail(string emailAddress);

        void SendSms(string phoneNumber);
    }
}
