/*
 * Fetches generated holidays from an IHolidayServer for one institution and stores them through
 * DpApi as eServices time locks. The call to the synchronous "createEsTimeLockSequences" function
 * is sent with a fixed time window. Dates are padded to a fixed length before sending. Any
 * failure, including a non-zero return code, is traced and shown in a message box instead of being
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EBooking;
using cz.valvivex.com.EBooking;
using System.Xml;
using Newtonsoft.Json;
using System.Windows;
using EbookingContract.ESERVICES;

namespace EBooking.EServices
{
    public class HolidayManagement
    {
        /// <summary>
        /// Fixed bounds of the window sent as timeFrom and timeTo, formatted as yyyyMMdd; they do
        /// not depend on the holidays being sent.
        /// </summary>
        DateTime maxDate = WHRuleAbstract.END_DATE;
        DateTime minDate = new DateTime(1900, 1, 1);

        /// <summary>
        /// defPeriodYears is passed to the server unchanged; a null holiday list means nothing is
        /// sent.
        /// </summary>
        public void GenerateHolidays(string vxInstitutionId, IHolidayServer server, DpApi dpApi, int defPeriodYears = 2)
		{
            var transformedHolidays = server.GenerateRemoteHolidays(vxInstitutionId, defPeriodYears);
            if (transformedHolidays != null)
            {
                SaveHolidaysToDBE(vxInstitutionId, transformedHolidays, server, dpApi);
            }
		}

        /// <summary>
        /// A date string of 8 characters or fewer gets six zeros appended, so an 8-character
        /// yyyyMMdd value becomes 14 characters; longer strings pass through unchanged.
        /// </summary>
        private string AddZerosToDateStringIfNeeded(string datestring)
        { 
            var res = datestring;
            if (datestring.Length <= 8)
            {
                res = string.Format("{0}000000", datestring);

            }
            return res;
        }

        /// <summary>
        /// Each holiday becomes an anonymous object whose property names become the JSON field
        /// names, with IsAllDay sent as the strings "true" or "false" and the owner type as its
        /// enum name.
        /// </summary>
        private void SaveHolidaysToDBE(string vxInstitutionId, List<Holiday> holidaysToStore, IHolidayServer server, DpApi dpApi)
        {
            var newHolidays = holidaysToStore.Select(x => new
            {
                StartDate = AddZerosToDateStringIfNeeded(x.StartDate),
                EndDate = AddZerosToDateStringIfNeeded(x.EndDate),
                OwnerId = x.OwnerId,
                OwnerType = x.HolidayOwnerType.ToString(),
                IsAllDay = x.IsAllDay ? "true" : "false",
                Reason = x.Name

            }).ToList();


            var inputJson = new
            {
                vxInstitutionCode = vxInstitutionId,
                timeFrom = $"{minDate.ToString("yyyyMMdd")}",
                timeTo = $"{maxDate.ToString("yyyyMMdd")}",
                esTimeLocks = newHolidays

            };
            
            try
            {
                var json = JsonConvert.SerializeObject(inputJson, Newtonsoft.Json.Formatting.Indented);
                
                string resultJson;
                // The call is synchronous; the result code and the returned JSON are both traced
                // before the code is checked.
                int res = dpApi.get_StateCallCustomfunctionSynchronous("host:vitax", "createEsTimeLockSequences", json, out resultJson);
               
                System.Diagnostics.Trace.WriteLine("---");
                System.Diagnostics.Trace.WriteLine("function: createEsTimeLockSequences");
                var traceContent = new StringBuilder();
                traceContent.AppendLine($"res: {res}");
                traceContent.AppendLine($"resultJson: {resultJson}");
                System.Diagnostics.Trace.WriteLine(traceContent.ToString());
                if(res != 0)
                {
                    throw new Exception($"eServices returned incorrect value: {res}");
                }


            }
            catch (Exception ex)
            {
                // The error is only reported to the user, so callers of GenerateHolidays cannot
                // tell that storing failed.
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                MessageBox.Show(ex.Message);
            }
        }

    }
}
