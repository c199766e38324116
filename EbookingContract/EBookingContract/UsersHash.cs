using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace EbookingContract
{
    /// <summary>
    /// User hash
    /// </summary>
    public class UsersHash
    {
        /// <summary>
        /// Determines whether [is sequence changed] new/modified user detection method [String] 
        /// </summary>
        /// <param name="entries">The entries.[String]</param>
        /// <param name="preserveOldHash">if set to <c>true</c> [preserve old hash].</param>
        /// <returns>
        ///   <c>true</c> if [is sequence changed]; otherwise, <c>false</c>.
        /// </returns>
        public bool UsersChanged(cz.valvivex.com.EBooking.User[] entries, bool preserveOldHash = false)
        {
            bool retval = false;
            byte[] newHash = this.GetUsersHash(entries ?? new cz.valvivex.com.EBooking.User[] { });
            if (!newHash.SequenceEqual(this.previousUsersHash))
                retval = true;
            if (!preserveOldHash)
                this.previousUsersHash = newHash;
            return retval;
        }

        /// <summary>
        /// Gets the strings hash.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <returns>byte[]</returns>
        private byte[] GetUsersHash(cz.valvivex.com.EBooking.User[] entries)
        {
            using (SHA1Managed sha1 = new SHA1Managed())
            {
                var stream = new MemoryStream();
                var writer = new StreamWriter(stream);
                entries.ToList().ForEach(s =>
                {
                    writer.Write(s.ToString());
                });
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                return sha1.ComputeHash(stream);
            }
        }

        private byte[] previousUsersHash = new byte[20];
    }
}
