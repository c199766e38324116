/*
 * Holds a person's name parts for the service contract: first and family name plus a title and
 * title suffix, all strings that stay null until set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class Person
    {
        [DataMember()]
        public string FamilyName { get; set; }

        [DataMember()]
        public string FirstName { get; set; }

        [DataMember()]
        public string Title { get; set; }

        [DataMember()]
        public string TitleSuffix { get; set; }

        public Person()
        {
        }
    }
}
