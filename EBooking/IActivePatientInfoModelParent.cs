/*
 * Supplies the active patient, panel width and expanded state, and observably fetches the
 * requested data items for several patient ids at once.
 */
namespace EBooking
{
    using System;
    using System.ComponentModel;
    using cz.valvivex.com.EBooking;

    public interface IActivePatientInfoModelParent : INotifyPropertyChanged
    {
        AbstractPatient ActivePatientAbstract { get; }

        bool ActivePatientInfoExpanded { get; set; }

        double LeftInfoPannelItemWidth { get; }
        IObservable<PaciCrate[]> GetPatientsInfo2Observable(int[] patientId, string[] requestedData);
    }
}
