/*
 * Carries the data for one e-mail notification request: its kind in Type, plus the appointment or
 * appointments, the day and calendar segments and the print data it concerns. It has no logic;
 * each property reads and writes its own backing field, and all of them start null or at their
 * default.
 */
using System;
using System.Collections.Generic;

using cz.valvivex.com.EBooking;

namespace EBooking
{
    public class SendEmailRequest
    {
        public SendEmailRequest()
        {
        }

        public AppointmentCli App { get => app; set => app = value; }
        public IEnumerable<AppointmentCli> Apps { get => apps; set => apps = value; }
        public DateSegmentRef[] DateRef { get => dateRef; set => dateRef = value; }
        public PrintDataModel[] PrintDataModels { get => printDataModels; set => printDataModels = value; }
        public SendEmailRequestTypeEnum Type { get => type; set => type = value; }

        private AppointmentCli app;
        private IEnumerable<AppointmentCli> apps;
        private DateSegmentRef[] dateRef;
        private PrintDataModel[] printDataModels;
        private SendEmailRequestTypeEnum type;
    }
}
