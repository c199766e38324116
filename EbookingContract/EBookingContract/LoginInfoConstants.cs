/*
 * Holds -1 as the user id that marks a user who is not logged in.
 */
using System;

namespace EbookingContract
{
    public static class LoginInfoConstants
    {
        public const Int32 USERNOTLOGGED = -1;
    }
}
