/*
 * Converts between System.DayOfWeek and DayOfWeekInIdentifier, maps identifiers to Czech names,
 * and carries them inside Guids. Each weekday has a plain value plus an odd (_L) and an even (_S)
 * variant. Splitting and normalising are inverse steps: SplitDayOfWeekInIdentifier and
 * GetSplittedDayOfWeek go from a plain day to its variants, while GetNormalDayOfWeekByDay and
 * ConvertToDayOfWeek fold the variants back. For example, PONDELI split with evenDay true gives
 * PONDELI_S, which normalises to PONDELI and converts to Monday. ToCalendarIdGuid and
 * ToDayOfWeekInDefinition store and read the identifier in the last byte of a Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking
{
    /// <summary>
    /// Provides extension methods for manipulation with DayOfWeekInIdentifier
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public static class DayOfWeekInIdentifierExtension
    {
        /// <summary>
        /// Yields one of the seven plain identifiers and never an odd or even variant. For example,
        /// DayOfWeek.Thursday gives CTVRTEK.
        /// </summary>
        public static DayOfWeekInIdentifier ConvertFromDayOfWeek(this DayOfWeek day)
        {
            // PONDELI is the fallback for an integer cast to DayOfWeek that lies outside its seven
            // named values.
            var dayInIdentifier = DayOfWeekInIdentifier.PONDELI;
            switch (day)
            {
                case DayOfWeek.Monday:
                    dayInIdentifier = DayOfWeekInIdentifier.PONDELI;
                    break;
                case DayOfWeek.Tuesday:
                    dayInIdentifier = DayOfWeekInIdentifier.UTERY;
                    break;
                case DayOfWeek.Wednesday:
                    dayInIdentifier = DayOfWeekInIdentifier.STREDA;
                    break;
                case DayOfWeek.Thursday:
                    dayInIdentifier = DayOfWeekInIdentifier.CTVRTEK;
                    break;
                case DayOfWeek.Friday:
                    dayInIdentifier = DayOfWeekInIdentifier.PATEK;
                    break;
                case DayOfWeek.Saturday:
                    dayInIdentifier = DayOfWeekInIdentifier.SOBOTA;
                    break;
                case DayOfWeek.Sunday:
                    dayInIdentifier = DayOfWeekInIdentifier.NEDELE;
                    break;
            }

            return dayInIdentifier;
        }

        /// <summary>
        /// A day's plain, odd and even variants all map to the same DayOfWeek; for example,
        /// STREDA_L, STREDA and STREDA_S all give Wednesday.
        /// </summary>
        public static DayOfWeek ConvertToDayOfWeek(this DayOfWeekInIdentifier day)
        {
            // Monday is returned for any value that matches no case.
            var dayOfWeek = DayOfWeek.Monday;
            switch (day)
            {
                case DayOfWeekInIdentifier.PONDELI_L:
                case DayOfWeekInIdentifier.PONDELI:
                case DayOfWeekInIdentifier.PONDELI_S:
                    dayOfWeek = DayOfWeek.Monday;
                    break;
                case DayOfWeekInIdentifier.UTERY:
                case DayOfWeekInIdentifier.UTERY_L:
                case DayOfWeekInIdentifier.UTERY_S:
                    dayOfWeek = DayOfWeek.Tuesday;
                    break;
                case DayOfWeekInIdentifier.STREDA_L:
                case DayOfWeekInIdentifier.STREDA:
                case DayOfWeekInIdentifier.STREDA_S:
                    dayOfWeek = DayOfWeek.Wednesday;
                    break;
                case DayOfWeekInIdentifier.CTVRTEK_L:
                case DayOfWeekInIdentifier.CTVRTEK:
                case DayOfWeekInIdentifier.CTVRTEK_S:
                    dayOfWeek = DayOfWeek.Thursday;
                    break;
                case DayOfWeekInIdentifier.PATEK_L:
                case DayOfWeekInIdentifier.PATEK:
                case DayOfWeekInIdentifier.PATEK_S:
                    dayOfWeek = DayOfWeek.Friday;
                    break;
                case DayOfWeekInIdentifier.SOBOTA_L:
                case DayOfWeekInIdentifier.SOBOTA:
                case DayOfWeekInIdentifier.SOBOTA_S:
                    dayOfWeek = DayOfWeek.Saturday;
                    break;
                case DayOfWeekInIdentifier.NEDELE_L:
                case DayOfWeekInIdentifier.NEDELE:
                case DayOfWeekInIdentifier.NEDELE_S:
                    dayOfWeek = DayOfWeek.Sunday;
                    break;
            }

            return dayOfWeek;
        }

        /// <summary>
        /// Returns Split for a plain day and Merge for everything else, so PATEK gives Split and
        /// PATEK_S gives Merge. Split comes back exactly when IsDayOfWeekInIdentifierSplittedDay
        /// returns false.
        /// </summary>
        public static DayOfWeekAction GetColumnHeaderOperationFromGuid(this DayOfWeekInIdentifier dayOfWeek)
        {
            var result = DayOfWeekAction.Merge;
            switch (dayOfWeek)
            {
                case DayOfWeekInIdentifier.PONDELI:
                case DayOfWeekInIdentifier.UTERY:
                case DayOfWeekInIdentifier.STREDA:
                case DayOfWeekInIdentifier.CTVRTEK:
                case DayOfWeekInIdentifier.PATEK:
                case DayOfWeekInIdentifier.SOBOTA:
                case DayOfWeekInIdentifier.NEDELE:
                    result = DayOfWeekAction.Split;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Strips the odd or even marker: SOBOTA_L and SOBOTA_S both give SOBOTA. A plain day, or
        /// any unlisted value, comes back unchanged through the default branch.
        /// </summary>
        public static DayOfWeekInIdentifier GetNormalDayOfWeekByDay(this DayOfWeekInIdentifier day)
        {
            // Every branch overwrites this start value, because the default branch returns the
            // input itself.
            var result = DayOfWeekInIdentifier.PONDELI;
            switch (day)
            {
                case DayOfWeekInIdentifier.PONDELI_L:
                case DayOfWeekInIdentifier.PONDELI_S:
                    result = DayOfWeekInIdentifier.PONDELI;
                    break;
                case DayOfWeekInIdentifier.UTERY_L:
                case DayOfWeekInIdentifier.UTERY_S:
                    result = DayOfWeekInIdentifier.UTERY;
                    break;
                case DayOfWeekInIdentifier.STREDA_L:
                case DayOfWeekInIdentifier.STREDA_S:
                    result = DayOfWeekInIdentifier.STREDA;
                    break;
                case DayOfWeekInIdentifier.CTVRTEK_L:
                case DayOfWeekInIdentifier.CTVRTEK_S:
                    result = DayOfWeekInIdentifier.CTVRTEK;
                    break;
                case DayOfWeekInIdentifier.PATEK_L:
                case DayOfWeekInIdentifier.PATEK_S:
                    result = DayOfWeekInIdentifier.PATEK;
                    break;
                case DayOfWeekInIdentifier.SOBOTA_L:
                case DayOfWeekInIdentifier.SOBOTA_S:
                    result = DayOfWeekInIdentifier.SOBOTA;
                    break;
                case DayOfWeekInIdentifier.NEDELE_L:
                case DayOfWeekInIdentifier.NEDELE_S:
                    result = DayOfWeekInIdentifier.NEDELE;
                    break;
                default:
                    result = day;
                    break;
            }

            return result;
        }

        /// <summary>
        /// A true evenDay picks the _S variant and false picks _L; for example, CTVRTEK with true
        /// gives CTVRTEK_S. The input must be a plain day, because an already split value such as
        /// CTVRTEK_L matches no case and the result stays PONDELI.
        /// </summary>
        public static DayOfWeekInIdentifier GetSplittedDayOfWeek(this DayOfWeekInIdentifier day, bool evenDay)
        {
            var result = DayOfWeekInIdentifier.PONDELI;
            switch (day)
            {
                case DayOfWeekInIdentifier.PONDELI:
                    result = evenDay ? DayOfWeekInIdentifier.PONDELI_S : DayOfWeekInIdentifier.PONDELI_L;
                    break;
                case DayOfWeekInIdentifier.UTERY:
                    result = evenDay ? DayOfWeekInIdentifier.UTERY_S : DayOfWeekInIdentifier.UTERY_L;
                    break;
                case DayOfWeekInIdentifier.STREDA:
                    result = evenDay ? DayOfWeekInIdentifier.STREDA_S : DayOfWeekInIdentifier.STREDA_L;
                    break;
                case DayOfWeekInIdentifier.CTVRTEK:
                    result = evenDay ? DayOfWeekInIdentifier.CTVRTEK_S : DayOfWeekInIdentifier.CTVRTEK_L;
                    break;
                case DayOfWeekInIdentifier.PATEK:
                    result = evenDay ? DayOfWeekInIdentifier.PATEK_S : DayOfWeekInIdentifier.PATEK_L;
                    break;
                case DayOfWeekInIdentifier.SOBOTA:
                    result = evenDay ? DayOfWeekInIdentifier.SOBOTA_S : DayOfWeekInIdentifier.SOBOTA_L;
                    break;
                case DayOfWeekInIdentifier.NEDELE:
                    result = evenDay ? DayOfWeekInIdentifier.NEDELE_S : DayOfWeekInIdentifier.NEDELE_L;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns false for the seven plain days and true for each odd or even variant, and also
        /// for any value not listed.
        /// </summary>
        public static bool IsDayOfWeekInIdentifierSplittedDay(this DayOfWeekInIdentifier day)
        {
            switch (day)
            {
                case DayOfWeekInIdentifier.PONDELI:
                case DayOfWeekInIdentifier.UTERY:
                case DayOfWeekInIdentifier.STREDA:
                case DayOfWeekInIdentifier.CTVRTEK:
                case DayOfWeekInIdentifier.PATEK:
                case DayOfWeekInIdentifier.SOBOTA:
                case DayOfWeekInIdentifier.NEDELE:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// A plain day yields two entries, odd variant first and then even: NEDELE gives NEDELE_L
        /// followed by NEDELE_S. Any other value yields a one-element array holding itself, so
        /// splitting an already split day returns it unchanged.
        /// </summary>
        public static DayOfWeekInIdentifier[] SplitDayOfWeekInIdentifier(this DayOfWeekInIdentifier dayToSplit)
        {
            // The queue keeps insertion order, so ToArray returns the odd variant before the even
            // one.
            Queue<DayOfWeekInIdentifier> values = new Queue<DayOfWeekInIdentifier>();

            switch (dayToSplit)
            {
                case DayOfWeekInIdentifier.PONDELI:
                    values.Enqueue(DayOfWeekInIdentifier.PONDELI_L);
                    values.Enqueue(DayOfWeekInIdentifier.PONDELI_S);
                    break;
                case DayOfWeekInIdentifier.UTERY:
                    values.Enqueue(DayOfWeekInIdentifier.UTERY_L);
                    values.Enqueue(DayOfWeekInIdentifier.UTERY_S);
                    break;
                case DayOfWeekInIdentifier.STREDA:
                    values.Enqueue(DayOfWeekInIdentifier.STREDA_L);
                    values.Enqueue(DayOfWeekInIdentifier.STREDA_S);
                    break;
                case DayOfWeekInIdentifier.CTVRTEK:
                    values.Enqueue(DayOfWeekInIdentifier.CTVRTEK_L);
                    values.Enqueue(DayOfWeekInIdentifier.CTVRTEK_S);
                    break;
                case DayOfWeekInIdentifier.PATEK:
                    values.Enqueue(DayOfWeekInIdentifier.PATEK_L);
                    values.Enqueue(DayOfWeekInIdentifier.PATEK_S);
                    break;
                case DayOfWeekInIdentifier.SOBOTA:
                    values.Enqueue(DayOfWeekInIdentifier.SOBOTA_L);
                    values.Enqueue(DayOfWeekInIdentifier.SOBOTA_S);
                    break;
                case DayOfWeekInIdentifier.NEDELE:
                    values.Enqueue(DayOfWeekInIdentifier.NEDELE_L);
                    values.Enqueue(DayOfWeekInIdentifier.NEDELE_S);
                    break;
                default:
                    values.Enqueue(dayToSplit);
                    break;
            }

            return values.ToArray();
        }

        /// <summary>
        /// Takes the byte array of Guid.Empty and overwrites only its last byte with the identifier
        /// cast to byte, leaving the other fifteen as they were. The day therefore appears in the
        /// final two hex digits of the Guid's string form. The round trip through
        /// ToDayOfWeekInDefinition holds only for identifier values that fit in one byte.
        /// </summary>
        public static Guid ToCalendarIdGuid(this DayOfWeekInIdentifier dayOfWeekInDefinition)
        {
            byte[] bytes;
            Guid guid = Guid.Empty;

            bytes = guid.ToByteArray();
            bytes[bytes.Length - 1] = (byte)dayOfWeekInDefinition;

            return new Guid(bytes);
        }

        /// <summary>
        /// Reads only the last byte and ignores the other fifteen, so any Guid, not just one built
        /// by ToCalendarIdGuid, decodes to some identifier. The cast does not check that the byte
        /// matches a declared member.
        /// </summary>
        public static DayOfWeekInIdentifier ToDayOfWeekInDefinition(this Guid calendarId)
        {
            byte[] bytes = calendarId.ToByteArray();

            return (DayOfWeekInIdentifier)bytes[bytes.Length - 1];
        }

        /// <summary>
        /// Returns the full Czech day name, adding liché or sudé for odd and even variants, with
        /// the adjective's ending changing by day (Středa lichá but Pátek lichý). An unlisted value
        /// gives an empty string.
        /// </summary>
        public static string ToDayOfWeekName(this DayOfWeekInIdentifier calendarId)
        {
            var dayName = string.Empty;

            switch (calendarId)
            {
                case DayOfWeekInIdentifier.PONDELI:
                    dayName = "Pondělí";
                    break;
                case DayOfWeekInIdentifier.UTERY:
                    dayName = "Úterý";
                    break;
                case DayOfWeekInIdentifier.STREDA:
                    dayName = "Středa";
                    break;
                case DayOfWeekInIdentifier.CTVRTEK:
                    dayName = "Čtvrtek";
                    break;
                case DayOfWeekInIdentifier.PATEK:
                    dayName = "Pátek";
                    break;
                case DayOfWeekInIdentifier.SOBOTA:
                    dayName = "Sobota";
                    break;
                case DayOfWeekInIdentifier.NEDELE:
                    dayName = "Neděle";
                    break;
                case DayOfWeekInIdentifier.PONDELI_L:
                    dayName = "Pondělí liché";
                    break;
                case DayOfWeekInIdentifier.UTERY_L:
                    dayName = "Úterý liché";
                    break;
                case DayOfWeekInIdentifier.STREDA_L:
                    dayName = "Středa lichá";
                    break;
                case DayOfWeekInIdentifier.CTVRTEK_L:
                    dayName = "Čtvrtek lichý";
                    break;
                case DayOfWeekInIdentifier.PATEK_L:
                    dayName = "Pátek lichý";
                    break;
                case DayOfWeekInIdentifier.SOBOTA_L:
                    dayName = "Sobota lichá";
                    break;
                case DayOfWeekInIdentifier.NEDELE_L:
                    dayName = "Neděle lichá";
                    break;
                case DayOfWeekInIdentifier.PONDELI_S:
                    dayName = "Pondělí sudé";
                    break;
                case DayOfWeekInIdentifier.UTERY_S:
                    dayName = "Úterý sudé";
                    break;
                case DayOfWeekInIdentifier.STREDA_S:
                    dayName = "Středa sudá";
                    break;
                case DayOfWeekInIdentifier.CTVRTEK_S:
                    dayName = "Čtvrtek sudý";
                    break;
                case DayOfWeekInIdentifier.PATEK_S:
                    dayName = "Pátek sudý";
                    break;
                case DayOfWeekInIdentifier.SOBOTA_S:
                    dayName = "Sobota sudá";
                    break;
                case DayOfWeekInIdentifier.NEDELE_S:
                    dayName = "Neděle sudá";
                    break;
            }

            return dayName;
        }

        /// <summary>
        /// Returns a two-letter abbreviation, with a trailing L or S for the odd and even variants;
        /// for example, UTERY_S gives "Út S". An unlisted value gives an empty string.
        /// </summary>
        public static string ToDayOfWeekShortName(this DayOfWeekInIdentifier calendarId)
        {
            string dayName = string.Empty;

            switch (calendarId)
            {
                case DayOfWeekInIdentifier.PONDELI:
                    dayName = "Po";
                    break;
                case DayOfWeekInIdentifier.UTERY:
                    dayName = "Út";
                    break;
                case DayOfWeekInIdentifier.STREDA:
                    dayName = "St";
                    break;
                case DayOfWeekInIdentifier.CTVRTEK:
                    dayName = "Čt";
                    break;
                case DayOfWeekInIdentifier.PATEK:
                    dayName = "Pá";
                    break;
                case DayOfWeekInIdentifier.SOBOTA:
                    dayName = "So";
                    break;
                case DayOfWeekInIdentifier.NEDELE:
                    dayName = "Ne";
                    break;
                case DayOfWeekInIdentifier.PONDELI_L:
                    dayName = "Po L";
                    break;
                case DayOfWeekInIdentifier.UTERY_L:
                    dayName = "Út L";
                    break;
                case DayOfWeekInIdentifier.STREDA_L:
                    dayName = "St L";
                    break;
                case DayOfWeekInIdentifier.CTVRTEK_L:
                    dayName = "Čt L";
                    break;
                case DayOfWeekInIdentifier.PATEK_L:
                    dayName = "Pá L";
                    break;
                case DayOfWeekInIdentifier.SOBOTA_L:
                    dayName = "So L";
                    break;
                case DayOfWeekInIdentifier.NEDELE_L:
                    dayName = "Ne L";
                    break;
                case DayOfWeekInIdentifier.PONDELI_S:
                    dayName = "Po S";
                    break;
                case DayOfWeekInIdentifier.UTERY_S:
                    dayName = "Út S";
                    break;
                case DayOfWeekInIdentifier.STREDA_S:
                    dayName = "St S";
                    break;
                case DayOfWeekInIdentifier.CTVRTEK_S:
                    dayName = "Čt S";
                    break;
                case DayOfWeekInIdentifier.PATEK_S:
                    dayName = "Pá S";
                    break;
                case DayOfWeekInIdentifier.SOBOTA_S:
                    dayName = "So S";
                    break;
                case DayOfWeekInIdentifier.NEDELE_S:
                    dayName = "Ne S";
                    break;
            }

            return dayName;
        }
    }
}
