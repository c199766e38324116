/*
 * Carries an authenticated user's id, name, role and permissions as a data contract. It can be
 * built from a User, whose integer AisId becomes the string AuthUserId, or from three strings.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking;

[DataContract(Namespace = "http://cz.valvivex.com/")]
public class AuthorizedUser
{
    public AuthorizedUser()
    {
    }

    /// <summary>
    /// Permissions is left unset here. AisId is formatted with the invariant culture, so 1234
    /// always becomes "1234".
    /// </summary>
    public AuthorizedUser(User user)
    {
        AuthUserId = user.AisId.ToString(CultureInfo.InvariantCulture);
        Name = user.Name;
        AuthRole = user.Role;
    }

    public AuthorizedUser(string name, string aisId, string role)
    {
        AuthUserId = aisId;
        Name = name;
        AuthRole = role;
    }

    [DataMember]
    public string AuthRole { get; set; }

    [DataMember]
    public string AuthUserId { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public UserPermissions Permissions { get; set; }

    public override string ToString()
    {
        return $"{AuthUserId}|{Name}";
    }
}
