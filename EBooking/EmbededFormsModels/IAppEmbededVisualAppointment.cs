/*
 * Minimal view of an embedded appointment: its id, rule, user, global activity ids and
 * time-segment flag.
 */
using System;

namespace EBooking.EmbededFormsModels
{
    public interface IAppEmbededVisualAppointment
    {
        Guid[] GlobalActivitiesIDs { get; }

        Guid Id { get; set; }

        bool IsAppInTimeSegment { get; }

        Guid RuleID { get; }
        string UserID { get; }
    }
}
