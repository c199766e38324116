/*
 * Permission administration contract with user id strings, an animation time, all calendars and
 * authorized users. SetUserPermissions takes UserPermissions keyed by a string, passed as any
 * enumerable of key-value pairs.
 */
namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;


    using EbookingContract;

    public interface IPermissionsServer
    {
        #region Public Properties

        string AisAuthUserId { get; }

        string AisUserId { get; }

        int AnimationTime { get; }

        #endregion

        #region Public Methods and Operators

        List<cz.valvivex.com.EBooking.Calendar> GetAllCalendars();

        List<cz.valvivex.com.EBooking.AuthorizedUser> GetAuthUsers();

        void SetUserPermissions(IEnumerable<KeyValuePair<String, cz.valvivex.com.EBooking.UserPermissions>> permisions);

        #endregion
    }
}
