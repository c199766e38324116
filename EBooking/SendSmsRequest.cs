/*
 * Carries one SMS notification request: its Type, the appointment ids or day and calendar segments
 * it targets, an event type id, the contract's action type, and whether absences also get an SMS.
 * It is a plain data holder with no validation; the arrays start null and SmsForAbsencesToo starts
 * false.
 */
using System;

using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class SendSmsRequest
  {


        public Guid[] AppIds { get => appIds; set => appIds = value; }
        public DateSegmentRef[] DateRef { get => dateRef; set => dateRef = value; }
        public Guid EventType { get => eventType; set => eventType = value; }
        public bool SmsForAbsencesToo { get => smsForAbsencesToo; set => smsForAbsencesToo = value; }
        public EbookingContract.SmsForActionTypeEnum SmsTypeAction { get => smsTypeAction; set => smsTypeAction = value; }
        public SendSmsRequestTypeEnum Type { get => type; set => type = value; }

        private Guid[] appIds;
        private DateSegmentRef[] dateRef;
        private Guid eventType;
        private bool smsForAbsencesToo;
        private EbookingContract.SmsForActionTypeEnum smsTypeAction;
        private SendSmsRequestTypeEnum type;
  }
}
