/*
 * Serializable data contract that carries two appointment arrays, one of them the currently shown
 * appointments, and an array of date segment references.
 */
using System.Runtime.Serialization;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class DataForRefresh
    {
        #region Kód třídy DataForRefresh

        [DataMember]
        public Appointment[] AppointmentsDb;

        // objednávky, které jsou aktuálně zobrazeny
        [DataMember]
        public Appointment[] AppointmentsShown;

        [DataMember]
        public DateSegmentRef[] DateRefs;

        #endregion
    }
}
