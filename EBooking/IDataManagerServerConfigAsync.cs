/*
 * Sends configuration parts to the server and returns an XML element.
 */
namespace EBooking {
    public interface IDataManagerServerConfigAsync {
        System.Xml.XmlElement SetConfigPart(EbookingContract.ConfigPart[] confPart);
    }
}
