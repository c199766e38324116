using System;
using System.Runtime.Serialization;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class AppointmentsByDate
    {
        #region Kód třídy AppointmentsByDate

        [DataMember]
        public AppointmentPrintPresenter[] Appointments;

        /// <summary>
        ///     datum
        /// </summary>
        [DataMember]
        public DateTime Datum;

        /// <summary>
        ///     datum v textové formě, ve tvaru D pro aktuální kulturu
        /// </summary>
        [DataMember]
        public string DatumText;

        #endregion
    }
}
