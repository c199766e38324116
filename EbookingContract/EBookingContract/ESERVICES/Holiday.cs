/*
 * Holds one holiday as a data contract and converts it to and from a three-column database row of
 * institution id, date and name. The row constructor reads those columns by position, and
 * CreateDbRecord writes them in the same order, which must match GetTableDescription. Properties
 * outside those three columns fall back to the defaults of the parameterless constructor.
 */
using System;
using System.Globalization;

using cz.valvivex.com.EBooking;
using System.Runtime.Serialization;

namespace EbookingContract.ESERVICES
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    /// <summary>
    /// DHoliday
    /// </summary>
    public class Holiday
    {
        /// <summary>
        /// Every instance starts with these defaults, including rows read from the database,
        /// because the row constructor chains here.
        /// </summary>
        public Holiday()
        {
            this.HolidayOwnerType = PlanningSourceType.INSTITUTION;
            this.OwnerId = String.Empty;
            this.IsAllDay = true;
        }

        public Holiday(Object[] dbRecord) : this()
        {
            this.VxInstitutionId = dbRecord[0].ToString();
            // Year is padded to four digits and month and day to two, so the string always parses
            // back with the yyyyMMdd pattern used in CreateDbRecord.
            this.StartDate = String.Format("{0:0000}{1:00}{2:00}", ((DateTime)dbRecord[1]).Year,
                                                               ((DateTime)dbRecord[1]).Month,
                                                               ((DateTime)dbRecord[1]).Day);
            this.EndDate = this.StartDate; // one day holiday
            this.Name = dbRecord[2].ToString();
        }


        #region Public Properties

        [DataMember]
        public String EndDate { get; set; }

        [DataMember]
        public PlanningSourceType HolidayOwnerType { get; set; }

        [DataMember]
        public Boolean IsAllDay { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String OwnerId { get; set; }

        [DataMember]
        public String StartDate { get; set; }

        [DataMember]
        public String VxInstitutionId { get; set; }


        #endregion Public Properties

        public Holiday Clone()
        {
            return new Holiday
            {
                EndDate = this.EndDate,
                HolidayOwnerType = this.HolidayOwnerType,
                IsAllDay = this.IsAllDay,
                Name = this.Name,
                OwnerId = this.OwnerId,
                StartDate = this.StartDate,
                VxInstitutionId = this.VxInstitutionId
            };
        }

        #region Static Methods 

        public static String[] GetTableDescription()
        {
            return new String[]{"vxinstitutionid",
                                "date",
                                "name"
                                };
        }

        /// <summary>
        /// Throws FormatException unless StartDate is exactly eight digits in yyyyMMdd form.
        /// EndDate is not written, so a reloaded holiday ends on its start day.
        /// </summary>
        public Object[] CreateDbRecord()
        {
           return  new Object[]{this.VxInstitutionId,
                                DateTime.ParseExact(this.StartDate,"yyyyMMdd",CultureInfo.InvariantCulture),
                                this.Name
                                };
        }

        #endregion Static Methods
    }

}
