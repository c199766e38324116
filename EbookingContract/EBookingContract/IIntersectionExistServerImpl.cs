using System;

namespace EbookingContract
{
    public interface IIntersectionExistServerImpl
    {
        /// <summary>
        /// Returns array of appointments, which start within date segment refs. This is done, in order to minimalize hits to db.
        /// If its call is asynchonous, than called is IcalendarLifeClient, which invokes IWebLifeClient for filling of incomming data
        /// with cache, and GetAppointments as it is. Call with aspx use his ancestor LifeClient, which type is T, may be different
        /// according to call - for check agains working hours can be called web cache client (IWebLifeClient), but for truly checking
        /// whenever exists any rezervation, we need to call server. 
        /// Case: Move one appointment by x hours. Algorithm: 
        /// 1. Fill data (cache) using Day calendar segments 
        /// 2. Check working hours -> if correct next, if not, Show error
        /// 3. Check, if we are moving to empty (Day calendar segments are same, as in 1). If yes, move and refresh screen,
        /// if false, next
        /// 4. Show message box: There is shifting, will you wait or cancel
        /// 5. Call GetAppointmentsForMoving as second regular server call, when we must be correct with data.
        /// </summary>
        /// <param name="dateSegments">Array of segments, in which we search</param>
        /// <param name="aisUserId">User wich is used to deciding if result are cropped due their permissions</param>
        /// <param name="includeDeletedApps">Used only when true for MessageServer, where one need to return appointments even with state
        /// 'deleted'</param>
        /// <returns>Array of found appointments with does not empty UserData attribute.</returns>
        cz.valvivex.com.EBooking.Appointment[] GetAppointments(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments,
                                                          Int32 aisUserId, 
                                                          Boolean? includeDeletedApps);
    }
}
