/*
 * Contract for a holiday source that reports its server version, builds remote holidays for an
 * institution and period, and saves one holiday.
 */
using EbookingContract.ESERVICES;
using System;
using System.Collections.Generic;

namespace EBooking.EServices
{
    public interface IHolidayServer
    {
        System.Version ServerVersion { get; }
        List<Holiday> GenerateRemoteHolidays(string vxInstitutionId, int defPeriodYears);
        void SaveHolidayToDb(Holiday svatek);
    }
}
