/*
 * Supplies a fixed pseudo-user for universal working hours, with the constant ID and display name.
 * GetUser builds a new User on each call, so callers never share an instance.
 */
using System;

using cz.valvivex.com.EBooking;

namespace EbookingContract.WorkingHours
    {
    /// <summary>
    /// WUniversalWHUser
    /// </summary>
    public class UniversalWHUser
    {
        #region Public Properties 

        public const int ID = -4242;
        public const string USER_NAME = "Univerzální pracovní doba";
        #endregion Public Properties 

        #region Public Methods 

        public static User GetUser()
        {
           return new User(String.Empty, USER_NAME, "V", ID, String.Empty, String.Empty, String.Empty, false);
        }

        #endregion Public Methods 
    }
    }
