/*
 * Wraps one protocol record for display and routes a double-click back to the owning parent. Only
 * SMS records that are EventData instances open anything, through the parent's ViewSms with the
 * record's id.
 */
using cz.valvivex.com.EBooking;
using EbookingContract;

namespace EBooking
{
    public class AppointmentEventModel
    {
        private ProtocolInfo ev;
        private IAppointmentEventModelParent parent;

        public AppointmentEventModel(IAppointmentEventModelParent parent, ProtocolInfo ev)
        {
            this.ev = ev;
            this.parent = parent;
        }

        public ProtocolInfo Info
        {
            get
            {
                return ev;
            }
        }

        public void DoubleClick()
        {
            // Other protocol types fall through with no action.
            switch (ev.ProtocolType)
            {
                case ProtocolType.SMS:
                    if (ev is EventData)
                    {
                        var evData = ev as EventData;
                        parent.ViewSms(evData.Id);
                    }
                    break;
            }
        }
    }
}
