/*
 * Describes a planning source by Guid, name and type, where identity depends on Id alone, and
 * supplies one fixed institution-wide source whose Guid and text are held in static fields.
 */
using System;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking;

[DataContract(Namespace = "http://cz.valvivex.com/", Name = nameof(PlanningSource))]
public class PlanningSource
{
    public PlanningSource(Guid id, String name, PlanningSourceType type)
    {
        Id = id;
        Name = name;
        Type = type;
    }

    public PlanningSource()
    {
    }

    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public String Name { get; set; }

    [DataMember]
    public PlanningSourceType Type { get; set; }

    public static readonly Guid ALL_ORG_WHEXC_ID = Guid.Parse("8F3844A7-5371-4D90-B7AA-69916D4618F5");
    public static readonly string ALL_ORG_WHEXC_TEXT = "Celofiremní dovolená";

    /// <summary>
    /// Each call returns a new instance, but all of them are equal under Equals because they share
    /// ALL_ORG_WHEXC_ID.
    /// </summary>
    public static PlanningSource GetAllOrgPlanningSource()
    {
        return new PlanningSource(ALL_ORG_WHEXC_ID, ALL_ORG_WHEXC_TEXT,
            PlanningSourceType.INSTITUTION);
    }

    public override bool Equals(Object obj)
    {
        if (obj == null)
        {
            return false;
        }

        // This is an exact type check, so an instance of a derived class never equals a
        // PlanningSource, even with the same Id.
        if (obj.GetType() != typeof(PlanningSource))
        {
            return false;
        }

        return ((PlanningSource)obj).Id == Id;
    }

    /// <summary>
    /// Hashes Id only, which matches Equals, so instances can serve as dictionary keys by Id.
    /// </summary>
    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public override String ToString()
    {
        return Name;
    }
}
