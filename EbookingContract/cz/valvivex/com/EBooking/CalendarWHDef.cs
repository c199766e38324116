/*
 * Holds the working-hour rules of one calendar, grouped under string keys in UsersWHRules, and
 * renders them as text. GetWorkingUsersIds returns those keys, and it gives an empty array, not
 * null, when the dictionary is unset.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using cz.valvivex.com.EBooking;
using CalendarCntlTypes;

namespace cz.valvivex.com.EBooking
{
    /// <summary>
    /// Represents Working hours of user
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class CalendarWHDef
    {
        public CalendarWHDef()
        {
        }

        [DataMember]
        public Guid CalendarId { get; set; }

        [DataMember]
        public Dictionary<string, WHRuleDef[]> UsersWHRules { get; set; }

        public string[] GetWorkingUsersIds()
        {
            string[] userArr = new string[0];
            if (this.UsersWHRules != null)
            {
                userArr = this.UsersWHRules.Keys.ToArray();
            }

            return userArr;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // The first line is the calendar id in the hyphenated 8-4-4-4-12 digit form without
            // braces.
            builder.AppendLine(CalendarId.ToString("d"));

            if (UsersWHRules != null && UsersWHRules.Count > 0)
            {
                foreach (var userWHRulePair in UsersWHRules)
                {
                    // Each rule goes on its own line through its ToString, and the key itself is
                    // not printed. A key with an empty rule array prints the key followed by a
                    // fixed marker text instead.
                    if (userWHRulePair.Value.Count() > 0)
                    {
                        builder.AppendLine(string.Join(Environment.NewLine, userWHRulePair.Value.ToList()));
                    }
                    else
                    {
                        builder.AppendLine(userWHRulePair.Key + " | ziadne segmenty");
                    }
                }
            }

            return builder.ToString();
        }
    }
}
