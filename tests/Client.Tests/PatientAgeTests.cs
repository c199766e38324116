/*
 * Checks two outputs of the active patient's panel without a server: the age text built by VekObj
 * and the tooltip of the last visit. The tooltip test sets the panel's private patient data by
 * reflection and reads the resulting property.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using cz.valvivex.com.EBooking;
using EBooking;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// What the active patient's panel shows: the patient's age in years, months and days (VekObj) and the last visit's tooltip.
    /// </summary>
    public class PatientAgeTests
    {
        [Fact]
        public void The_days_after_the_last_full_month_are_counted_in_the_month_before_the_reference_date()
        {
            var age = new VekObj();
            // From the 20th of one month to the 5th of the month after next: one full month runs
            // to the 20th of the month before the reference date's month, which has 30 days,
            // leaving 10 days there plus 5, which gives 15.
            age.Calculate(new DateTime(2023, 5, 20), new DateTime(2023, 7, 5));

            Assert.Equal("0 roků, 1 měsíc, 15 dní", age.ToString());
        }

        /// <summary>
        /// A parent that returns nulls and zeros; the panel model only needs one to be constructed.
        /// </summary>
        private class Parent : IActivePatientInfoModelParent
        {
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public AbstractPatient ActivePatientAbstract => null;
            public bool ActivePatientInfoExpanded { get; set; }
            public double LeftInfoPannelItemWidth => 0;
            public IObservable<PaciCrate[]> GetPatientsInfo2Observable(int[] patientId, string[] requestedData) => null;
        }

        [Fact]
        public void A_report_row_of_the_last_visit_shows_its_diagnosis_and_its_procedure()
        {
            var model = new ActivePatientInfoModel(new Parent());
            var visit = new PaciLastVisit { Date = new DateTime(2023, 7, 5), Report = new PaciReport { DiagnoseCode = "J06", DiagnoseCodeName = "Akutní infekce" } };
            visit.Report.ReportRows.Enqueue(new PaciReportRow { DiagnoseCode = "J06", ProcedureCode = "01021", ProcedureName = "Vyšetření" });
            // the panel gets the patient's data through Init's dispatcher, which Mono lacks
            typeof(ActivePatientInfoModel).GetProperty("currentPaciCrate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, new PaciCrate { LastVisit = visit });

            // The report row appears as the tooltip's last line, after a newline and with a
            // trailing space.
            Assert.EndsWith("\nDg: J06 Výkon: 01021 Vyšetření ", model.PatientLastVisitToolTip);
        }
    }
}
