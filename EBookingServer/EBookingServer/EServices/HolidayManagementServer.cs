/*
 * Produces one-day holiday records for an institution from HolidayHelper's per-year table and
 * drops those already past. GenerateHolidays covers defPeriodYears calendar years starting with
 * the current one and then trims to today. The result is ordered by year and then by key within
 * each year.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EBookingServer.EServices
{
    public static class HolidayManagementServer
    {
        public static List<EbookingContract.ESERVICES.Holiday> GenerateHolidays(List<EbookingContract.ESERVICES.Holiday> dbLoadedHolidays, string vxInstitutionId, int defPeriodYears = 2)
        {
            // With the default of 2, current year Y yields holidays for Y and Y+1. A count of 0
            // gives an empty list, and a negative count makes Enumerable.Range throw.
            var generatedSvatkyForAllYears = GetHolidaysForAllYears(vxInstitutionId, Enumerable.Range(DateTime.Now.Year, defPeriodYears));
            return TrimHolidaysToCurrentDate(generatedSvatkyForAllYears);
        }

        public static List<EbookingContract.ESERVICES.Holiday> GetHolidaysForAllYears(string vxInstitutionId, IEnumerable<int> yearsToProcess)
        {
            //use list for keeping order for generated as to have list ordered by year and then by day in year 
            List<EbookingContract.ESERVICES.Holiday> result = new List<EbookingContract.ESERVICES.Holiday>();

            foreach (var currYear in yearsToProcess)
            {
                // Each table key is written after the year to form the date.
                // TrimHolidaysToCurrentDate parses "yyyyMMdd", so keys must be four-digit
                // month-day strings: key "1224" in year Y gives "Y1224".
                var svatkyHash = EbookingContract.HolidayHelper.GenerateHolidaysForYear(currYear);

                // Only string keys are used, and sorting them keeps day order within the year.
                // StartDate and EndDate are the same, so each record covers a single day.
                svatkyHash.Keys.OfType<string>().OrderBy(x => x).Select(x => new EbookingContract.ESERVICES.Holiday
                {
                    VxInstitutionId = vxInstitutionId,
                    StartDate = string.Format("{1}{0}", x, currYear),
                    EndDate = string.Format("{1}{0}", x, currYear),
                    Name = svatkyHash[x]
                }).ToList().ForEach(y => result.Add(y));
            }
            return result;
        }

        public static List<EbookingContract.ESERVICES.Holiday> TrimHolidaysToCurrentDate(IEnumerable<EbookingContract.ESERVICES.Holiday> generatedSvatkyForAllYears)
        {
            // Dates are parsed with the invariant culture and compared with the local date.
            // Today's holiday is kept and earlier ones are removed. Any StartDate not in exact
            // "yyyyMMdd" form throws FormatException.
            return generatedSvatkyForAllYears.Where(x => DateTime.ParseExact(x.StartDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture)>=DateTime.Today).ToList();
        }
    }
}
