/*
 * Holds a user's identity and profile fields as a data contract, with constructors for an empty
 * instance, for the eight basic fields, and for a copy of another user.
 */
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking;

[DataContract(Namespace = "http://cz.valvivex.com/", Name = nameof(User))]
public class User
{
    public User()
    {
    }

    /// <summary>
    /// AvatarHash and RedirectedTo are not parameters, so they stay null here.
    /// </summary>
    public User(string icp, string name, string role, int aisId, string speciality, string shortName, string abbrev,
        bool isDisabled)
    {
        AisId = aisId;
        Name = name;
        Role = role;
        ICP = icp;
        Specialty = speciality;
        ShortName = shortName;
        Abbrev = abbrev;
        IsDisabled = isDisabled;
    }

    /// <summary>
    /// Copies all ten properties, including AvatarHash and RedirectedTo. All of them are strings,
    /// ints or bools, so the copy is independent of user.
    /// </summary>
    public User(User user) : this()
    {
        AisId = user.AisId;
        Name = user.Name;
        ShortName = user.ShortName;
        Abbrev = user.Abbrev;
        Role = user.Role;
        ICP = user.ICP;
        Specialty = user.Specialty;
        IsDisabled = user.IsDisabled;
        AvatarHash = user.AvatarHash;
        RedirectedTo = user.RedirectedTo;
    }

    [DataMember]
    public string Abbrev { get; set; }

    [DataMember]
    public int AisId { get; set; }

    [DataMember]
    public string AvatarHash { get; set; }

    [DataMember]
    public string ICP { get; set; }

    [DataMember]
    public bool IsDisabled { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string RedirectedTo { get; set; }

    [DataMember]
    public string Role { get; set; }

    [DataMember]
    public string ShortName { get; set; }

    [DataMember]
    public string Specialty { get; set; }

    /// <summary>
    /// Formats as "AisId|Name", the same pattern AuthorizedUser.ToString uses.
    /// </summary>
    public override string ToString()
    {
        return $"{AisId}|{Name}";
    }
}
