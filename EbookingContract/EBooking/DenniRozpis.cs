using System;
using System.Runtime.Serialization;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class DenniRozpis
    {
        #region Kód třídy DenniRozpis

        [DataMember]
        public Appointment[] Appointments;

        /// <summary>
        ///     Appointments grouped in AppointmentsByDates
        /// </summary>
        [DataMember]
        public AppointmentsByDate[] AppointmentsByDateCollection;

        [DataMember]
        public string CalendarName { get; set; }

        /// <summary>
        ///     datum začátku
        /// </summary>
        [DataMember]
        public DateTime Datum;

        /// <summary>
        ///     datum konce
        /// </summary>
        [DataMember]
        public DateTime DatumEnd;

        /// <summary>
        ///     datum konce v textové formě, ve tvaru D pro aktuální kulturu
        /// </summary>
        [DataMember]
        public string DatumEndText
        {
            get => DatumEnd.ToString("D", System.Globalization.CultureInfo.CurrentCulture);
            set { }
        }

        /// <summary>
        ///     datum začátku v textové formě, ve tvaru D pro aktuální kulturu
        /// </summary>
        [DataMember]
        public string DatumText
        {
            get => Datum.ToString("D", System.Globalization.CultureInfo.CurrentCulture);
            set { }
        }

        /// <summary>
        ///     titulek reportu
        /// </summary>
        [DataMember]
        public string Header { get; set; }

        /// <summary>
        ///     titulek reportu
        /// </summary>
        [DataMember]
        public string HeaderDailyPlan { get; set; }

        /// <summary>
        ///     pacient (přihlášený uživatel) do kterého se vyplňuje název v případě denního plánu
        /// </summary>
        [DataMember]
        public string PatientName { get; set; }


        /// <summary>
        ///     velikost fontu tisku
        /// </summary>
        [DataMember]
        public int PrintFontSize { get; set; }

        /// <summary>
        ///     příznak tisku sloupce pojišťovny
        /// </summary>
        [DataMember]
        public bool PrintIsuranceCompanyColumn { get; set; }

        /// <summary>
        ///     příznak tisku sloupce telefonu
        /// </summary>
        [DataMember]
        public bool PrintPhoneNumberColumn { get; set; }

        /// <summary>
        ///     příznak tisku sumarizační tabulky délky
        /// </summary>
        [DataMember]
        public bool PrintSummaryDelkaColumn { get; set; }

        /// <summary>
        ///     příznak tisku sumarizační tabulky lékaře
        /// </summary>
        [DataMember]
        public bool PrintSummaryLekarColumn { get; set; }

        /// <summary>
        ///     příznak tisku času bez doplňující informace za pomlčkou
        /// </summary>
        [DataMember]
        public bool PrintTimeFromValueOnly { get; set; }

        #endregion
    }
}
