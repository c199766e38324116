/*
 * Internal contract that imports data from one g2Data XmlElement.
 */
using System.Xml;

namespace EBooking
{
    interface IG2AisImporter
    {
       void ImportDataFromAIS(XmlElement g2Data);
    }
}
