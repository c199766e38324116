/*
 * Maps a row of ebooking.calendars for Dapper.Contrib and converts it into the contract Calendar.
 * New rows start with Canceled and EServicesActive false and an empty ContactPhone. The copy
 * constructor copies every stored field over those defaults.
 */
using CalendarCntl.Contract;
using Dapper.Contrib.Extensions;
using System;

namespace EBookingServer.DBTypes
{
    [Table("ebooking.calendars")]
    internal class CalendarDB
    {
        public CalendarDB()
        {
            Canceled = false;
            EServicesActive = false;
            ContactPhone = "";
        }

        /// <summary>
        /// Chains to the default constructor first, then overwrites each field with the source's
        /// value.
        /// </summary>
        public CalendarDB(CalendarDB cal) : this()
        {
            Id = cal.Id;
            Name = cal.Name;
            ShortName = cal.ShortName;
            Abbrev = cal.Abbrev;
            OwnerAisId = cal.OwnerAisId;
            ResourceType = cal.ResourceType;
            EServicesActive = cal.EServicesActive;
            Canceled = cal.Canceled;
            ContactPhone = cal.ContactPhone;
            SmsTemplateId = cal.SmsTemplateId;
        }

        public string Abbrev { get; set; }
        public bool Canceled { get; set; }
        public bool EServicesActive { get; set; }
        [Key]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string OwnerAisId { get; set; }
        /// <summary>
        /// Derived, not stored: one fixed label for ResourceType.User and another for every other
        /// resource type.
        /// </summary>
        public string OwnerType 
        { 
            get 
            {
                if (ResourceType == cz.valvivex.com.EBooking.ResourceType.User)
                {
                    return "Osoba";
                }
                return "Pracoviště"; 
            } 
        }
        public cz.valvivex.com.EBooking.ResourceType ResourceType { get; set; }
        public string ShortName { get; set; }
        public string ContactPhone { get; set; }
        public Guid? SmsTemplateId { get; set; }

        public cz.valvivex.com.EBooking.Calendar GetCalendar()
        {
            // Copies each stored field into a new contract Calendar; OwnerType is not part of it.
            return new cz.valvivex.com.EBooking.Calendar
            {
                Canceled = Canceled,
                EServicesActive = EServicesActive,
                Abbrev = Abbrev,
                Id = Id,
                Name = Name,
                OwnerAisId = OwnerAisId,
                ResourceType = ResourceType,
                ShortName = ShortName,
                ContactPhone = ContactPhone,
                SmsTemplateId = SmsTemplateId,
            };
        }

        public override string ToString()
        {
            return $"{Id}|{Name}";
        }

    }
}
