/*
 * Starts an asynchronous import from AIS with G2 XML and reports its status.
 */
using EbookingContract;
using System.Xml;

namespace EBooking.Import
{
    public interface IImportModelDataManager
    {
        ImportDataStatus GetImportDataFromAISStatus();
        void ImportDataFromAISAsync(XmlElement g2Data);
    }
}
