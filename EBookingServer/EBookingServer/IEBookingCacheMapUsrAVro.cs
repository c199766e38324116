/*
 * Cache contract with a single lookup returning an EsAbstractPatient for a patientaisidFull
 * string.
 */
using cz.valvivex.com.EBooking;
using EBooking;
using EBooking.EServices;
using EbookingContract;
using System.Xml.Serialization;

namespace EBookingServer
{
    public interface IEBookingCacheMapUsrAVro
    {
        EsAbstractPatient GetMapUrsAV(string patientaisidFull);

    }

}
