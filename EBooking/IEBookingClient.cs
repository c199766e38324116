/*
 * Entry points the host system uses to initialize, open, feed data into and close the module.
 */
using System.Xml;
namespace EBooking
{
    public interface IEBookingClient
    {
        object ComMsmHandle { get; set; }

        void Close();
        void ImportDataFromAIS2(XmlElement element);
        void Init2(IInitStruct initStruct);
        void Open2(IOpenStruct spenStruct);
    }
}
