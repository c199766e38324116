/*
 * Translates between presence-state identifiers held as GUID text, the PresenceState enum and a
 * short Czech description of each state. The string overloads compare text exactly, so input must
 * match the lowercase hyphenated form of the constants. Unmatched input yields an empty string or
 * PresenceState.Unknown rather than an error. GetPresenceStateID reverses GetPresenceStateById for
 * the four mapped states.
 */
namespace EbookingContract
{
    using System;

    using cz.valvivex.com.EBooking;

    public class PresenceConstants
    {
        /// <summary>
        /// The identifiers are lowercase hyphenated GUID text, the form Guid.ToString() returns,
        /// which lets the Guid overload delegate to the string one.
        /// </summary>
        public const string PATIENT_NOT_PRESENTED_WITHOUT_EXCUSE = "fa3e42f5-853e-4e8c-8b62-9f297c0887a0";

        public const string PATIENT_NOT_PRESENTED_WITH_EXCUSE = "036bacad-df6d-48d0-864f-07a719134da6";

        public const string PATIENT_PRESENTED = "bd2168cd-19fc-4248-aab2-4bbac1c8e402";

        public const string PATIENT_REBOOKED = "24236afa-a78b-4196-b86c-b2d087cbd2b5";

        /// <summary>
        /// These count thresholds are plain static fields rather than constants, so they can be
        /// reassigned at run time; nothing in this class reads them.
        /// </summary>
        public static int NOT_PRES_BUT_EXC_AMOUNT_LAST_APPS = 5;

        public static int NOT_PRES_BUT_EXC_MIN_AMOUNT = 1;

        public static int NOT_PRES_NOT_EXC_AMOUNT_LAST_APPS = 5;

        public static int NOT_PRES_NOT_EXC_MIN_AMOUNT = 1;

        public static string GetPresenceDescriptionByID(Guid eventTypeId)
        {
            return GetPresenceDescriptionByID(eventTypeId.ToString());
        }

        public static string GetPresenceDescriptionByID(string guidText)
        {
            string presenceState = string.Empty;
            // A switch on a string is an ordinal, case-sensitive match: uppercase or brace-wrapped
            // GUID text falls through and leaves the empty string.
            switch (guidText)
            {
                case PATIENT_NOT_PRESENTED_WITH_EXCUSE:
                    presenceState = "Omluvená absence";
                    break;
                case PATIENT_NOT_PRESENTED_WITHOUT_EXCUSE:
                    presenceState = "Neomluvená absence";
                    break;
                case PATIENT_PRESENTED:
                    presenceState = "Pacient se dostavil";
                    break;
                case PATIENT_REBOOKED:
                    presenceState = "Pacient se přeobjednal";
                    break;
            }

            return presenceState;
        }

        public static PresenceState GetPresenceStateById(string guidText)
        {
            PresenceState state = PresenceState.Unknown;
            // Unmatched text, including null, keeps Unknown.
            switch (guidText)
            {
                case PATIENT_NOT_PRESENTED_WITH_EXCUSE:
                    state = PresenceState.NotPresentedButExcused;
                    break;
                case PATIENT_NOT_PRESENTED_WITHOUT_EXCUSE:
                    state = PresenceState.NotPresentedNotExcused;
                    break;
                case PATIENT_PRESENTED:
                    state = PresenceState.Presented;
                    break;
                case PATIENT_REBOOKED:
                    state = PresenceState.Rebooked;
                    break;
            }

            return state;
        }

        public static string GetPresenceStateID(PresenceState state)
        {
            string eventId = string.Empty;
            // Unknown and any other value leave eventId empty, so round trips hold only for the
            // four mapped states. Example: Presented gives PATIENT_PRESENTED, which
            // GetPresenceStateById maps back to Presented.
            switch (state)
            {
                case PresenceState.Presented:
                    eventId = PATIENT_PRESENTED;
                    break;
                case PresenceState.NotPresentedButExcused:
                    eventId = PATIENT_NOT_PRESENTED_WITH_EXCUSE;
                    break;
                case PresenceState.NotPresentedNotExcused:
                    eventId = PATIENT_NOT_PRESENTED_WITHOUT_EXCUSE;
                    break;
                case PresenceState.Rebooked:
                    eventId = PATIENT_REBOOKED;
                    break;
            }

            return eventId;
        }

        /// <summary>
        /// Column names of a presence record, in the positional order of its fields.
        /// </summary>
        public static string[] GetTableDescription()
        {
            return new string[]
                   {
                       "appointment_id",
                       "patient_ais_id",
                       "presence_state_id",
                       "note",
                   };

        }
    }
}
