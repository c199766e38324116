/*
 * Pairs a presence state with an optional date, both set only by the constructor and read-only to
 * other code.
 */
using cz.valvivex.com.EBooking;
using System;

namespace EBookingServer {
    public class PresenceStateCrate {
        public PresenceStateCrate(PresenceState presence, DateTime? date) {
            this.PresenceState = presence;
            this.PresenceStateDate = date;
        }
        public PresenceState PresenceState { get; private set; }
        public DateTime? PresenceStateDate { get; private set; }
    }
}
