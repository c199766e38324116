/*
 * Describes a working-hours rule: a calendar, a user, a start date, a WHRuleType and an array of
 * DayDefinition entries, serialized as a WCF data contract. For the calendar cache database only
 * the five scalar columns are written; GetTableDescription fixes their names and order,
 * CreateDbRecord fills them in that order, and the day definitions are left out.
 * SplittedDaysDefinitions expands each definition into one copy per identifier its DayOfWeek
 * splits into. AreDayDefinitionsConsistent checks, day by day through the private helper, that no
 * plain identifier appears together with its _S or _L variant. Both evaluated properties read
 * DaysDefinitions on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class WHRuleDef
    {
        public WHRuleDef()
        {

        }
        /// <summary>
        /// DaysDefinitions starts as an empty array here, while the parameterless constructor
        /// leaves it null; both evaluated properties enumerate it directly, so it must be set
        /// before they are read.
        /// </summary>
        public WHRuleDef(Guid id, 
                        DateTime startDate, 
                        WHRuleType type) : this()
        {
            Id = id;
            StartDate = startDate;
            Type = type;
            DaysDefinitions = new DayDefinition[] { };
        }

        /// <summary>
        /// Runs the id, start date and type constructor first, so DaysDefinitions is already empty,
        /// then adds the calendar and user.
        /// </summary>
        public WHRuleDef(Guid calendarId, 
                         string userId, 
                         Guid id, 
                         DateTime startDate, 
                         WHRuleType type) : this(id, startDate, type)
        {
            CalendarId = calendarId;
            UserID = userId;
        }


        #region Domain object

        [DataMember]
        public Guid CalendarId { get; set; }
        [DataMember]
        public DayDefinition[] DaysDefinitions { get; set; }
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Returns an array, in which all DayOfWeekinIdentifiers defined with setters,
        /// are splitted to SIGNAL and conditioned definitions.
        /// STREDA_S is splitted to SIGNAL definition STREDA and conditioned definition STREDA_S
        /// P25_STREDA_S_PUL is splitted to SIGNAL definition STREDA_S, and conditioned definitions P25 and PUL
        /// </summary>
        public DayDefinition[] SplittedDaysDefinitions
        {
            get
            {
                // Each definition yields one copy per identifier returned by
                // SplitDayOfWeekInIdentifier, and each copy's DayOfWeek is replaced by that
                // identifier; per the summary, one STREDA_S entry yields two copies, STREDA and
                // STREDA_S. The queue keeps the split order.
                var q = DaysDefinitions.SelectMany(dd =>
                {
                    var copies = new Queue<DayDefinition>();
                    foreach (var dayToDefine in dd.DayOfWeek.SplitDayOfWeekInIdentifier())
                    {
                        var copy = dd.Copy(true);
                        copy.DayOfWeek = dayToDefine;
                        copies.Enqueue(copy);
                    }
                    return copies;
                });

                // A new array of new copies is built on every read, so changing a returned element
                // does not alter DaysDefinitions through this property.
                return q.ToArray();
            }
        }

        [DataMember]
        public DateTime StartDate { get; set; }
        [DataMember]
        public WHRuleType Type { get; set; }
        [DataMember]
        public string UserID { get; set; }

        #endregion

        #region CalendarContainerCache DB support

        /// <summary>
        /// Column order here fixes the index used for each value in CreateDbRecord.
        /// </summary>
        public static string[] GetTableDescription()
        {
            return new string[]
            {
                "id",
                "calendar_id",
                "user_id",
                "start_date",
                "rule_type"
            };
        }

        /// <summary>
        /// Indexes 0 to 4 match the five column names above; UserID may be null in the record.
        /// </summary>
        public object[] CreateDbRecord()
        {
            object[] dbRecord = new object[GetTableDescription().Length];

            dbRecord[0] = this.Id;
            dbRecord[1] = this.CalendarId;
            dbRecord[2] = this.UserID;
            dbRecord[3] = this.StartDate;
            dbRecord[4] = this.Type;

            return dbRecord;
        }
        #endregion

        #region Properties evaluated 

        /// <summary>
        /// Checks, that for no day of week is the steady definition defined together with
        /// an even or odd one (shortcuts are STREDA, STREDA_S and STREDA_L)
        /// </summary>
        public bool AreDayDefinitionsConsistent
        {
            get
            {
                // The seven helper results are combined with AND, so one inconsistent day makes
                // the whole rule inconsistent. For example, {STREDA, STREDA_L} gives false, while
                // {STREDA_S, STREDA_L} gives true, because only the plain identifier paired with a
                // variant is rejected.
                bool consistent = true;
                var definedDays = DaysDefinitions.Select(d => d.DayOfWeek).ToArray();
                consistent &= DaysListContainsAppropriateDaysIdentifiers(definedDays, DayOfWeekInIdentifier.PONDELI,
                                                                         DayOfWeekInIdentifier.PONDELI_S, DayOfWeekInIdentifier.PONDELI_L);
                consistent &= DaysListContainsAppropriateDaysIdentifiers(definedDays, DayOfWeekInIdentifier.UTERY,
                                                                         DayOfWeekInIdentifier.UTERY_S, DayOfWeekInIdentifier.UTERY_L);
                consistent &= DaysListContainsAppropriateDaysIdentifiers(definedDays, DayOfWeekInIdentifier.STREDA,
                                                                         DayOfWeekInIdentifier.STREDA_S, DayOfWeekInIdentifier.STREDA_L);
                consistent &= DaysListContainsAppropriateDaysIdentifiers(definedDays, DayOfWeekInIdentifier.CTVRTEK,
                                                                         DayOfWeekInIdentifier.CTVRTEK_S, DayOfWeekInIdentifier.CTVRTEK_L);
                consistent &= DaysListContainsAppropriateDaysIdentifiers(definedDays, DayOfWeekInIdentifier.PATEK,
                                                                         DayOfWeekInIdentifier.PATEK_S, DayOfWeekInIdentifier.PATEK_L);
                consistent &= DaysListContainsAppropriateDaysIdentifiers(definedDays, DayOfWeekInIdentifier.SOBOTA,
                                                                         DayOfWeekInIdentifier.SOBOTA_S, DayOfWeekInIdentifier.SOBOTA_L);
                consistent &= DaysListContainsAppropriateDaysIdentifiers(definedDays, DayOfWeekInIdentifier.NEDELE,
                                                                         DayOfWeekInIdentifier.NEDELE_S, DayOfWeekInIdentifier.NEDELE_L);
                return consistent;
            }
        }

        #endregion


        public override string ToString()
        {
            // The "d" format writes the calendar Guid as 32 hex digits with hyphens, and the short
            // date string follows the current culture.
            return string.Format("{0} | {1} | {2} | {3} | {4}", 
                                 UserID, 
                                 CalendarId.ToString("d"), 
                                 Id, 
                                 StartDate.ToShortDateString(), 
                                 Type.ToString()); 
        }

        private bool DaysListContainsAppropriateDaysIdentifiers(DayOfWeekInIdentifier[] definedDays, 
                                                                DayOfWeekInIdentifier day, 
                                                                DayOfWeekInIdentifier evenday, 
                                                                DayOfWeekInIdentifier oddday)
        {
            var consistent = true;

            // Gives false only when the plain identifier and at least one of its two variants are
            // both present; a plain identifier repeated on its own still passes.
            if (definedDays.Contains(day) && (definedDays.Contains(evenday) || definedDays.Contains(oddday)))
                consistent = false;

            return consistent;
        }
    }
}
