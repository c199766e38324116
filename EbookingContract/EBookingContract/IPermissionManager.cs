using System;
using valvivex.lib.service;
using cz.valvivex.com.EBooking;

namespace EbookingContract
{
    /// <summary>
    /// Roles, which may be set to specified user. Many of them can be OR-ed as bit flags.
    /// </summary>
    [Flags]
    public enum PermissionRole : int
    {
        ActivityAndCategoriesContributor = 0, //Kontributor na cinnosti a kategorie
        AppointmentContributor = 1, //Kontributor na rezervace
        CalendarContributor = 2, //Kontributor kalendare
        CalendarReader = 3, //Ctenar kalendare
        Contributor = 4, //Kontributor
        WorkingHoursCalendarContributor = 5, //Kontributor pracovni doby
        DefineCalendarContributor = 6, //Definovat kalendare
        ClickDocWebCalContributor = 7, //Kontributor ClickDoc webkalendare
        ClickDocAppApprovalContributor = 8, //Schvalovaani/odmitani ClickDoc aplikace, pouze ClickDoc, nedatobena
        VALIDATE_CHANGES_PERFORM = 9,
        VALIDATE_CHANGES_RUN = 10
    }

    public interface IPermissionManagerDataManagerServerImpl : IIntersectionExistServerImpl
    {
        Calendar[] GetCalendars();
    }

    public interface IPermissionManagerDataManagerServer
    {
        AuthorizedUser[] GetAuthUsersInternal();
        User[] GetUsersInternal(Int32 aisUserId, String compName);
        TimeSegment[] GetWorkingHours(DateSegmentRef[] dateSegments);
    }

    public interface IPermissionManager
    {
        PermissionResponse IsUserInRole(IPermissionManagerDataManagerServerImpl serverImpl,
                                                                     IPermissionManagerDataManagerServer server,
                                                                     ILoginInfo loginInfo,
                                                                     PermissionRole role,
                                                                     Appointment origApp,
                                                                     Appointment newApp,
                                                                     Guid calendarID);
    }
}
