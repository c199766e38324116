/*
 * Identifies one day of one calendar and serves as a value key. Equality, hashing and the text
 * form all rest on CalendarId and Date alone.
 */
using CalendarCntl.Contract;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class DateSegmentRef : IDateSegmentRef
    {
        public DateSegmentRef()
            : base()
        {
        }

        public DateSegmentRef(Guid calendarId, DateTime date)
        {
            this.CalendarId = calendarId;
            this.Date = date;
        }

        public DateSegmentRef(IDateSegmentRef dateSegmentRef)
        {
            this.CalendarId = dateSegmentRef.CalendarId;
            this.Date = dateSegmentRef.Date;
        }

        [DataMember()]
        public Guid CalendarId { get; set; }

        [DataMember()]
        public DateTime Date { get; set; }

        /// <summary>User whose working hours are asked for; <see cref="UserWHInfoDef.NO_USERID"/> = all users.</summary>
        public string UserID { get; set; }

        /// <summary>
        /// UserID plays no part, so references to the same calendar and day for different users are
        /// equal. Null, or an object that is not a DateSegmentRef, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            DateSegmentRef objAsDateSegmentRef = obj as DateSegmentRef;
            bool blRetval = objAsDateSegmentRef != null;
            if (blRetval)
                blRetval = objAsDateSegmentRef.CalendarId.Equals(this.CalendarId) && objAsDateSegmentRef.Date.Equals(this.Date);

            return blRetval;
        }

        /// <summary>
        /// Hashes the same two values that Equals compares, so equal objects get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            var x = string.Format("{0}|{1}", this.CalendarId, this.Date);
            return x.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}|{1}", this.CalendarId, this.Date);
        }
    }
}
