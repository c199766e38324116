/*
 * Gives the builder what it reads from its owner: AIS database and user ids, calendars, users,
 * working hours for date segments, and appointments fetched asynchronously from an XML parameter.
 */
using cz.valvivex.com.EBooking;
using EBooking.EServices;
using System;
using System.Collections.Generic;
using System.Xml;

namespace EBooking.G2Contract
{
    public interface IPrehledTerminuPacientaBuilderParent
    {
        Guid AisDbId { get; }
        int AisUserId { get; }
        IObservable<AppointmentCli[]> GetAppointmentsByXmlAsync(XmlElement xmlParam);
        Calendar[] Calendars { get; }
        List<User> GetUsers();
        TimeSegment[] GetWorkingHours2(IEnumerable<CalendarCntl.Contract.IDateSegmentRef> dateSegments);
    }
}
