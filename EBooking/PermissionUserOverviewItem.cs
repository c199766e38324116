/*
 * Holds one user's name and three permission flags, all fixed at construction and exposed only
 * through read-only properties.
 */
namespace EBooking
{
    public class PermissionUserOverviewItem
    {
        private bool isActiveUser;
        private bool isPending;
        private bool isRestricted;
        private string userName;

        /// <summary>
        /// The boolean parameters come in a different order from the properties: restricted, then
        /// active, then pending.
        /// </summary>
        public PermissionUserOverviewItem(string userName, bool isRestricted, bool isActiveUser, bool isPending)
        {
            this.userName = userName;
            this.isRestricted = isRestricted;
            this.isActiveUser = isActiveUser;
            this.isPending = isPending;
        }

        public bool IsActiveUser
        {
            get { return isActiveUser; }
        }

        public bool IsPending
        {
            get { return isPending; }
        }

        public bool IsRestricted
        {
            get { return isRestricted; }
        }

        public string UserName
        {
            get { return userName; }
        }
    }
}
