/*
 * Pairs a Calendar with a flag saying whether it has a matching ClickDoc calendar; the
 * one-argument constructor sets that flag to false.
 */
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    public class ClickDocCalsWHInfoDef
    {
        public ClickDocCalsWHInfoDef()
        {

        }

        public ClickDocCalsWHInfoDef(Calendar calendar) : this(calendar, false)
        {
        }

        public ClickDocCalsWHInfoDef(Calendar calendar, bool hasclickdoccal)
        {
            this.Calendar = calendar;
            this.HasClickDocCalendar = hasclickdoccal;
        }

        [DataMember]
        public Calendar Calendar { get; set; }

        [DataMember]
        public bool HasClickDocCalendar { get; set; }

        public override string ToString()
        {
            // Calendar must be set here, since its Name and Id are read directly.
            return string.Format("{0}|{1}|{2}", Calendar.Name, Calendar.Id, HasClickDocCalendar);
        }
    }
}
