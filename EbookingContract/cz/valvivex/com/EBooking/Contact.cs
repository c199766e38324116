/*
 * Pairs a contact type with its value for data contract transfer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class Contact
    {
        public Contact()
        {
        }

        public Contact(ContactType Type, string ContactValue)
        {
            // The parameters share the properties' names, so this. is needed to reach the
            // properties.
            this.Type = Type;
            this.ContactValue = ContactValue;
        }

        [DataMember()]
        public string ContactValue { get; set; }

        [DataMember()]
        public ContactType Type { get; set; }
    }
}
