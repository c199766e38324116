/*
 * Data contracts that pair a rule Guid and a user id with an array of activities, each given by a
 * Guid, an integer Duration and an IsNoPatEvent flag. No logic is attached.
 */
using System;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking;

[DataContract(Namespace = "http://cz.valvivex.com/")]
public class ActivityInfo
{
    [DataMember]
    public Guid ActivityID { get; set; }

    [DataMember]
    public int Duration { get; set; }

    [DataMember]
    public bool IsNoPatEvent { get; set; }
}

[DataContract(Namespace = "http://cz.valvivex.com/")]
public class TimeSegmentWHInfo
{
    [DataMember]
    public ActivityInfo[] Activities { get; set; }

    [DataMember]
    public Guid RuleID { get; set; }

    [DataMember]
    public string UserID { get; set; }
}
