/*
 * Pairs each appointment label key with a Czech display caption in a *_LABEL constant. Two arrays
 * name all selectable keys and the keys that count as full patient info. AppLabel_ALL_DISABLED has
 * no caption and appears in neither array.
 */
using CalendarCntlTypes;

namespace CalendarCntlTypes
{
    public static class AppointmentLabels
    {
        public const string AppLabel_ACTIVITY = "activity";

        public const string AppLabel_ACTIVITY_LABEL = "Činnost";

        public const string AppLabel_ALL_DISABLED = "allDisabled";

        /// <summary>
        /// Declaring this above the constants it lists is valid because consts are compile-time
        /// values. It holds seven keys in display order. The array is public and writable, so any
        /// caller can change it for all users.
        /// </summary>
        public static string[] allItems = new string[] { AppLabel_TIME, AppLabel_PATIENT_NAME, AppLabel_INSURANCE_NUMBER, AppLabel_ACTIVITY, AppLabel_NOTE, AppLabel_PHONE_NUMBER, AppLabel_INSURANCE_CODE };

        public const string AppLabel_INSURANCE_CODE = "insuranceCode";

        public const string AppLabel_INSURANCE_CODE_LABEL = "Zdravotní pojišťovna";

        public const string AppLabel_INSURANCE_NUMBER = "insuranceNumber";

        public const string AppLabel_INSURANCE_NUMBER_LABEL = "Rodné číslo";

        public const string AppLabel_NOTE = "note";

        public const string AppLabel_NOTE_LABEL = "Poznámka";

        public const string AppLabel_PATIENT_NAME = "patientName";

        public const string AppLabel_PATIENT_NAME_LABEL = "Jméno pacienta";

        public const string AppLabel_PHONE_NUMBER = "phoneNumber";

        public const string AppLabel_PHONE_NUMBER_LABEL = "Telefonní číslo";

        public const string AppLabel_TIME = "time";

        public const string AppLabel_TIME_LABEL = "Čas";

        /// <summary>
        /// A two-key subset of allItems, with phone number first and then insurance code.
        /// </summary>
        public static string[] fullPatientInfoItems = new string[] { AppLabel_PHONE_NUMBER, AppLabel_INSURANCE_CODE };
    }
}
