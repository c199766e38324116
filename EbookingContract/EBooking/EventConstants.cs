/*
 * Maps event type identifiers, kept as lowercase hyphenated GUID strings, to a Czech description,
 * to the constant's own identifier and to a coarse category. Each lookup method turns the incoming
 * Guid into its default string form and switches over the constants, so the three methods agree
 * only if every new constant is added to each switch by hand. Ids that are not listed fall through
 * to an empty string or to EventCategory.Unknown rather than throwing. The class holds no state;
 * its members are constants, a nested enum and static methods.
 */
using System;

namespace EBooking
{
    public static class EventConstants
    {
        /// <summary>
        /// The value is negative, minus thirty days; code that adds it to a date moves back thirty
        /// days, while code that subtracts it would move forward.
        /// </summary>
        public const int SMS_REPLY_LOOKBACK_DAYS = -30;
        
        /// <summary>
        /// Event type ids are strings, not Guid values, because a Guid cannot be a const and switch
        /// case labels need constants. They are written in lowercase hyphenated form to match
        /// Guid.ToString() with no format argument; a constant written in upper case, with braces
        /// or without hyphens would never match any case.
        /// </summary>
        public const string EVENT_TYPE_EMAIL_SEND = "8f6c8567-2cf3-415e-929e-f6cfc13156d1";
        public const string EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE = "269a0a20-a3f0-4e5f-9210-d3d241d72253";
        /// <summary>
        /// Each *_PREVIEW id pairs with the id of the same name without the suffix; its description
        /// is the plain one followed by "zařazena do fronty", and GetEventCategory puts both in
        /// PatientSms.
        /// </summary>
        public const string EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE_PREVIEW = "a67ca977-1b1c-4d93-839a-f23341057d94";
        public const string EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE = "a0c4bfa6-81d0-4bf5-a189-8f3c4a85fd96";
        public const string EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE_PREVIEW = "496d2a4d-2b84-4018-8f53-09d2e0463192";
        public const string EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO = "9376ae75-7627-4e9e-9572-d1b9f660b527";
        public const string EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO_PREVIEW = "9c0661df-ee41-4ffb-840e-b69208f8815c";
        /// <summary>
        /// No switch in this class has a case for this id, so the lookups return an empty
        /// description, an empty name and EventCategory.Unknown for it.
        /// </summary>
        public const string EVENT_TYPE_SEND_SMS_REALLY_SEND = "6897774c-a14e-4d3e-a3d3-303f84133020";
        public const string EVENT_TYPE_SMS_AUTOMATIC_REMINDER = "5922c5d9-4e94-40f4-93c7-8e91af65469d";
        public const string EVENT_TYPE_SMS_NEGATIVE_RESPONSE_RECEIVED = "4f789e78-e6a6-43d7-a684-574be75a469a";
        public const string EVENT_TYPE_SMS_POSITIVE_RESPONSE_RECEIVED = "4af436a5-d3d1-4f2a-983d-25bf9013dfe1";
        public const string EVENT_TYPE_SMS_UNRECOGNIZED_RESPONSE_RECEIVED = "42347164-5abf-4a24-8050-8e0024c20849";
        public const string EVENT_TYPE_SMS_AUTOMATIC_REMINDER_PREVIEW = "d3b8befb-e4a5-4a96-a1f0-ccb26650cb4f";
        /// <summary>
        /// Like EVENT_TYPE_SEND_SMS_REALLY_SEND, this id has no case in any lookup below and is
        /// handled as an unknown id.
        /// </summary>
        public const string EVENT_TYPE_SMS_DELETED = "43c957be-9e83-4f6b-8d20-a93ea4acba25";
        public const string EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS = "9daa6e88-2943-4f2c-985e-faa485c6d421";
        public const string EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS_PREVIEW = "837b15a9-f6fa-43da-9157-589418dbb0f9";
        public const string EVENT_TYPE_SMS_MANUAL_SEND = "68eb9273-0595-4f41-ab22-d0d17507b529";
        public const string EVENT_TYPE_SMS_MANUAL_SEND_PREVIEW = "d41e19f3-6ce6-48eb-9e96-73352a1880a9";

        /// <summary>
        /// GetEventCategory maps both of these to AppointmentToDoTask.
        /// </summary>
        public const string EVENT_TYPE_TODOTASK_CREATED = "611cf013-082c-4104-84ca-50c0e699ac0e";
        public const string EVENT_TYPE_TODOTASK_SATISFIED = "4ce603e7-4265-444c-891b-cf41bcbcb9f5";
        /// <summary>
        /// These two are plain Czech text, not GUIDs; none of the lookup methods handles them, and
        /// they can never equal a Guid string.
        /// </summary>
        public const string APP_MODIFY_TYPE_CHANGE_DATE = "změna data";
        public const string APP_MODIFY_TYPE_CHANGE_TIME = "změna času";
        /// <summary>
        /// The only id that GetEventCategory maps to AppointmentIntFce.
        /// </summary>
        public const string EVENT_TYPE_APP_PAT_AUTOASSIGNED = "477060cf-f5e8-4935-9e14-c435387f1e13";

        /// <summary>
        /// Numeric values skip 3. GetEventCategory only ever returns Unknown, PatientSms,
        /// PatientEmail, AppointmentToDoTask or AppointmentIntFce, never Category_1 or Category_2.
        /// </summary>
        public enum EventCategory
        {
            Unknown = 0,
            PatientSms = 1,
            PatientEmail = 2,
            AppointmentToDoTask = 4,
            AppointmentIntFce = 5,
            Category_1 = 6,
            Category_2 = 7
        }

        /// <summary>
        /// Returns a Czech, human-readable description for a known event type, or an empty string
        /// for any other id, including Guid.Empty. Example: a Guid parsed from
        /// EVENT_TYPE_EMAIL_SEND prints in the same lowercase form, matches that case and yields
        /// the email text.
        /// </summary>
        public static string GetEventDescription(Guid eventTypeId)
        {
            string res = string.Empty;

            // Guid.ToString() gives the lowercase "D" format, with hyphens and no braces, which is
            // the form every case label uses; a Guid parsed from an upper-case string still prints
            // in lowercase, so the casing of the original input does not matter.
            switch (eventTypeId.ToString())
            {
                case EVENT_TYPE_SMS_AUTOMATIC_REMINDER_PREVIEW:
                    res = "Automaticky generovaná SMS s připomínkou zařazena do fronty";
                    break;
                case EVENT_TYPE_SMS_AUTOMATIC_REMINDER:
                    res = "Automaticky generovaná SMS s připomínkou";
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE_PREVIEW:
                    res = "SMS odeslaná při založení objednávky zařazena do fronty";
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE:
                    res = "SMS odeslaná při založení objednávky";
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE_PREVIEW:
                    res = "SMS odeslaná při změně termínu objednávky zařazena do fronty";
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE:
                    res = "SMS odeslaná při změně termínu objednávky";
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO_PREVIEW:
                    res = "SMS odeslaná při zrušení objednávky zařazena do fronty";
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO:
                    res = "SMS odeslaná při zrušení objednávky";
                    break;
                case EVENT_TYPE_SMS_MANUAL_SEND_PREVIEW:
                    res = "SMS ručně odeslaná uživatelem zařazena do fronty";
                    break;
                case EVENT_TYPE_SMS_MANUAL_SEND:
                    res = "SMS ručně odeslaná uživatelem";
                    break;
                case EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS_PREVIEW:
                    res = "hromadně odeslaná SMS upomínka zařazena do fronty";
                    break;
                case EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS:
                    res = "hromadně odeslaná SMS upomínka";
                    break;
                case EVENT_TYPE_SMS_NEGATIVE_RESPONSE_RECEIVED:
                    res = "Přijata SMS se zamítnutím účasti";
                    break;
                case EVENT_TYPE_SMS_POSITIVE_RESPONSE_RECEIVED:
                    res = "Přijata SMS s potvrzením účasti";
                    break;
                case EVENT_TYPE_SMS_UNRECOGNIZED_RESPONSE_RECEIVED:
                    res = "Přijata SMS s nerozpoznaným stavem účasti";
                    break;
                case EVENT_TYPE_EMAIL_SEND:
                    res = "odeslán email";
                    break;
                case EVENT_TYPE_TODOTASK_CREATED:
                    res = "vytvořen nový úkol";
                    break;
                case EVENT_TYPE_TODOTASK_SATISFIED:
                    res = "vytvoření objednávky z úkolu";
                    break;
                case EVENT_TYPE_APP_PAT_AUTOASSIGNED:
                    res = "přiřazení pacienta automatem podle RČ";
                    break;

            }

            return res;
        }

        /// <summary>
        /// Returns the identifier of the matching constant, produced with nameof so the text
        /// follows any rename of the constant; an unlisted id gives an empty string. Example: the
        /// id in EVENT_TYPE_SMS_MANUAL_SEND returns the text "EVENT_TYPE_SMS_MANUAL_SEND".
        /// </summary>
        public static string GetEventName(Guid eventTypeId)
        {
            string res = string.Empty;

            // Same string conversion and matching as GetEventDescription, so both methods
            // recognise the same nineteen ids.
            switch (eventTypeId.ToString())
            {
                case EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE:
                    res = nameof(EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE);
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE:
                    res = nameof(EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE);
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO:
                    res = nameof(EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO);
                    break;
                case EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS:
                    res = nameof(EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS);
                    break;
                case EVENT_TYPE_SMS_MANUAL_SEND:
                    res = nameof(EVENT_TYPE_SMS_MANUAL_SEND);
                    break;
                case EVENT_TYPE_SMS_AUTOMATIC_REMINDER:
                    res = nameof(EVENT_TYPE_SMS_AUTOMATIC_REMINDER);
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE_PREVIEW:
                    res = nameof(EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE_PREVIEW);
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE_PREVIEW:
                    res = nameof(EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE_PREVIEW);
                    break;
                case EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO_PREVIEW:
                    res = nameof(EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO_PREVIEW);
                    break;
                case EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS_PREVIEW:
                    res = nameof(EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS_PREVIEW);
                    break;
                case EVENT_TYPE_SMS_MANUAL_SEND_PREVIEW:
                    res = nameof(EVENT_TYPE_SMS_MANUAL_SEND_PREVIEW);
                    break;
                case EVENT_TYPE_SMS_AUTOMATIC_REMINDER_PREVIEW:
                    res = nameof(EVENT_TYPE_SMS_AUTOMATIC_REMINDER_PREVIEW);
                    break;
                case EVENT_TYPE_SMS_NEGATIVE_RESPONSE_RECEIVED:
                    res = nameof(EVENT_TYPE_SMS_NEGATIVE_RESPONSE_RECEIVED);
                    break;
                case EVENT_TYPE_SMS_POSITIVE_RESPONSE_RECEIVED:
                    res = nameof(EVENT_TYPE_SMS_POSITIVE_RESPONSE_RECEIVED);
                    break;
                case EVENT_TYPE_SMS_UNRECOGNIZED_RESPONSE_RECEIVED:
                    res = nameof(EVENT_TYPE_SMS_UNRECOGNIZED_RESPONSE_RECEIVED);
                    break;
                case EVENT_TYPE_EMAIL_SEND:
                    res = nameof(EVENT_TYPE_EMAIL_SEND);
                    break;
                case EVENT_TYPE_TODOTASK_CREATED:
                    res = nameof(EVENT_TYPE_TODOTASK_CREATED);
                    break;
                case EVENT_TYPE_TODOTASK_SATISFIED:
                    res = nameof(EVENT_TYPE_TODOTASK_SATISFIED);
                    break;
                case EVENT_TYPE_APP_PAT_AUTOASSIGNED:
                    res = nameof(EVENT_TYPE_APP_PAT_AUTOASSIGNED);
                    break;
                
            }

            return res;
        }

        /// <summary>
        ///     Get event category base by supplied event type (GUID) 
        /// </summary>
        /// <param name="eventTypeId"></param>
        /// <returns></returns>
        public static EventCategory GetEventCategory(Guid eventTypeId)
        {
            // Anything not listed below, including Guid.Empty, stays Unknown.
            EventCategory res = EventCategory.Unknown;

            // Cases for one category are stacked so they fall through to a single assignment; the
            // fifteen stacked SMS ids, whether sent, queued or received replies, all share
            // PatientSms.
            switch (eventTypeId.ToString())
            {
                case EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE:
                case EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE:
                case EVENT_TYPE_SEND_SMS_AFTER_APP_CHDATE_PREVIEW:
                case EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO:
                case EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS:
                case EVENT_TYPE_SMS_MANUAL_SEND:
                case EVENT_TYPE_SMS_AUTOMATIC_REMINDER:
                case EVENT_TYPE_SEND_SMS_AFTER_APP_SAVE_PREVIEW:
                case EVENT_TYPE_SMS_NEGATIVE_RESPONSE_RECEIVED:
                case EVENT_TYPE_SEND_SMS_AFTER_APP_STORNO_PREVIEW:
                case EVENT_TYPE_SMS_FOR_ALL_APPOINTMENTS_PREVIEW:
                case EVENT_TYPE_SMS_MANUAL_SEND_PREVIEW:
                case EVENT_TYPE_SMS_UNRECOGNIZED_RESPONSE_RECEIVED:
                case EVENT_TYPE_SMS_AUTOMATIC_REMINDER_PREVIEW:
                case EVENT_TYPE_SMS_POSITIVE_RESPONSE_RECEIVED:
                    res = EventCategory.PatientSms;
                    break;
                case EVENT_TYPE_EMAIL_SEND:
                    res = EventCategory.PatientEmail;
                    break;
                case EVENT_TYPE_TODOTASK_CREATED:
                case EVENT_TYPE_TODOTASK_SATISFIED:
                    res = EventCategory.AppointmentToDoTask;
                    break;
                case EVENT_TYPE_APP_PAT_AUTOASSIGNED:
                    res = EventCategory.AppointmentIntFce;
                    break;
            }

            return res;
        }
    }
}
