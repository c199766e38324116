/*
 * Contract for turning an item into an XElement or a string, given its IPrintSerializableParent.
 */
namespace EBooking
{
    using System.Xml.Linq;

    public interface IPrintSerializable
    {
        XElement Serialize(IPrintSerializableParent parent);

        string ToString(IPrintSerializableParent parent);
    }
}
