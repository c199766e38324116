/*
 * Carries one booking calendar's settings for data contract transfer, and converts them to and
 * from database rows. The record constructor reads a row stored as an object array in the column
 * order that GetTableDescription lists. CreateDbRecord builds an array in that same order for
 * writing back. The copy constructor clones an instance, and CrearteChangeRec compares two
 * instances to produce a pipe-separated log of the fields that differ. Both of those constructors
 * chain to the parameterless one, so its defaults apply before any field is overwritten.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class Calendar
    {
        public Calendar()
        {
            // A fresh calendar is not canceled, has e-services off and has an empty phone rather
            // than null.
            Canceled = false;
            EServicesActive = false;
            ContactPhone = "";
        }

        public Calendar(Calendar cal)
            : this()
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

        public Calendar(object[] rec)
            : this()
        {
            // Positions come from E_REC, which lines up with GetTableDescription. Slot 6, the
            // active column, is never read here.
            Id = Guid.Parse(rec[(int)E_REC.ID].ToString());
            Name = rec[(int)E_REC.NAME].ToString();
            ShortName = rec[(int)E_REC.SHORT_NAME].ToString();
            Abbrev = rec[(int)E_REC.ABBREV].ToString();
            OwnerAisId = rec[(int)E_REC.OWNER_ID].ToString();
            // The resource type is stored as the enum member's name, and Enum.Parse throws if the
            // text matches no member.
            ResourceType = (ResourceType)Enum.Parse(typeof(ResourceType), rec[(int)E_REC.RESOURCE_TYPE].ToString());
            // Both flags are unboxed directly, so their slots must hold boxed bool values. A
            // string such as "True" would throw InvalidCastException.
            EServicesActive = (bool)rec[(int)E_REC.ESERVICES_ACTIVE];
            Canceled = (bool)rec[(int)E_REC.IS_CANCELED];
            ContactPhone = rec[(int)E_REC.CONTACT_PHONE].ToString();
            // Text that is not a valid GUID leaves SmsTemplateId null instead of throwing. This
            // includes the empty string that DBNull.Value gives.
            Guid? smsTemplateId = null;
            Guid parsedSmsTemplateId;
            if (Guid.TryParse(rec[(int)E_REC.SMS_TEMPLATE_ID].ToString(), out parsedSmsTemplateId))
                smsTemplateId = parsedSmsTemplateId;

            SmsTemplateId = smsTemplateId;
        }

        [DataMember()]
        public string Abbrev { get; set; }

        [DataMember()]
        public bool Canceled { get; set; }

        [DataMember()]
        public bool EServicesActive { get; set; }

        [DataMember()]
        public Guid Id { get; set; }

        [DataMember()]
        public string Name { get; set; }

        [DataMember()]
        public string OwnerAisId { get; set; }

        /// <summary>
        /// This is not a data member, so it is computed on each read and never serialized.
        /// ResourceType.User yields one fixed label, and every other type yields the other.
        /// </summary>
        public string OwnerType
        {
            get
            {
                if (ResourceType == ResourceType.User)
                    return "Osoba";
                else
                    return "Pracoviště";
            }
        }

        [DataMember()]
        public ResourceType ResourceType { get; set; }

        [DataMember()]
        public string ShortName { get; set; }

        [DataMember()]
        public string ContactPhone { get; set; }

        [DataMember()]
        public Guid? SmsTemplateId { get; set; }

        /// <summary>
        /// These are the column names in storage order, and their positions match E_REC and
        /// CreateDbRecord.
        /// </summary>
        public static string[] GetTableDescription()
        {
            return (new string[] {
                                    "id",
                                    "name",
                                    "short_name",
                                    "abbrev",
                                    "owner_ais_id",
                                    "resource_type",
                                    "active",
                                    "eservices_active",
                                    "canceled",
                                    "contact_phone",
                                    "sms_template_id",});
        }

        /// <summary>
        /// Appends "Field=value|" for each field that differs, always writing cal's value. For
        /// example, Name "A" here and "B" in cal gives "Name=B|". Id and Canceled are not compared,
        /// so a change in only those fields returns an empty string.
        /// </summary>
        public string CrearteChangeRec(Calendar cal)
        {
            string retval = "";
            if (Name != cal.Name) retval += "Name=" + cal.Name + "|";
            if (ShortName != cal.ShortName) retval += "ShortName=" + cal.ShortName + "|";
            if (Abbrev != cal.Abbrev) retval += "Abbrev=" + cal.Abbrev + "|";
            if (OwnerAisId != cal.OwnerAisId) retval += "OwnerAisId=" + cal.OwnerAisId + "|";
            // Enum values are compared through their names.
            if (ResourceType.ToString() != cal.ResourceType.ToString()) retval += "ResourceType=" + cal.ResourceType.ToString() + "|";
            if (EServicesActive != cal.EServicesActive) retval += "EServicesActive=" + cal.EServicesActive.ToString() + "|";
            if (ContactPhone != cal.ContactPhone) retval += "ContactPhone=" + cal.ContactPhone + "|";
            // The lifted != treats two nulls as equal. A null in cal prints as "SmsTemplateId=|".
            if (SmsTemplateId != cal.SmsTemplateId)
                retval += "SmsTemplateId=" + cal.SmsTemplateId.ToString() + "|";


            return retval;

        }

        /// <summary>
        /// Builds a row in GetTableDescription order, with the active column always written as the
        /// string "True". Id, ResourceType and EServicesActive go in as text, Canceled as a boxed
        /// bool, and SmsTemplateId as a boxed Guid or null.
        /// </summary>
        public object[] CreateDbRecord()
        {
            return (new object[] { 
                                    this.Id.ToString(),
                                    this.Name,
                                    this.ShortName,
                                    this.Abbrev,
                                    this.OwnerAisId,
                                    this.ResourceType.ToString(),
                                    true.ToString(),
                                    this.EServicesActive.ToString(),
                                    this.Canceled,
                                    this.ContactPhone,
                                    this.SmsTemplateId
                                    });
        }

        /// <summary>
        /// Gives the Guid and the name joined by a pipe.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}|{1}", this.Id, this.Name);
        }

        /// <summary>
        /// These are indexes into the record array. Their order must stay in step with
        /// GetTableDescription, because the record constructor reads by these positions.
        /// </summary>
        private enum E_REC
        {
            ID = 0,
            NAME,
            SHORT_NAME,
            ABBREV,
            OWNER_ID,
            RESOURCE_TYPE,
            LANGUAGE_CODE,
            ESERVICES_ACTIVE,
            IS_CANCELED,
            CONTACT_PHONE,
            SMS_TEMPLATE_ID
        }
    }
}
