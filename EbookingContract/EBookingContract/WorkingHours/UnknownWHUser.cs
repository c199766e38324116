/*
 * Represents a user whose record is unknown, named by a fixed display name. GetUser parses the id
 * string: "42" gives id 42, while null or "abc" gives -1.
 */
using System;
using cz.valvivex.com.EBooking;

namespace EbookingContract.WorkingHours
    {
    /// <summary>
    /// WUnknownWHUser
    /// </summary>
    public class UnknownWHUser:User
        {
        public const string USER_NAME = "Neznámy uživatel";
        public UnknownWHUser(int id)
            : base(String.Empty, USER_NAME, "V", id, String.Empty, String.Empty, String.Empty, false)
            {
            }

        public UnknownWHUser()
            {
            }

        public static User GetUser(String id)
            {
            int userId;
            if(!Int32.TryParse(id, out userId)) userId=-1;
            return new UnknownWHUser(userId);
            }
        }
    }
