using System.Collections.Generic;
using cz.valvivex.com.EBooking;

namespace EBookingServer
{
	internal class UserToolbox
	{
		#region methods

		// METODA READ Users
		// Spolecna metoda pro doplneni avatar hashu pro uzivatele nactene z servicek.
		internal static void UpdateUsersWithAvatarHashes(User[] result, Dictionary<string, string> avatarhashes)
		{
			foreach (var ausr in result) {
				ausr.AvatarHash = avatarhashes[ausr.AisId.ToString()];
			}
		}

		// Spolecna metoda doplneni informace o redirectech uzivatelu.
		internal static void UpdateUsersWithUserRedirects(System.Guid aisDbId, User[] users, cz.valvivex.com.EBooking.UserRedirect[] userRedirects)
		{
			var userMap = new Dictionary<string, User>();
			foreach (User user in users) {
				var fullUserId = BuildFullUserid(aisDbId, user.AisId);
				userMap[fullUserId] = user; // Pro uzivatele z DB uz mame prefix pridan.
			}
			foreach (var userRedirect in userRedirects) {
				User originalUser;
				if (userMap.TryGetValue(userRedirect.OriginalUserId, out originalUser)) {
					originalUser.RedirectedTo = userRedirect.TargetUserId;
				}
			}
		}

		private static string BuildFullUserid(System.Guid aisDbId, int userId)
		{
			return string.Format("{0}_{1}", aisDbId, userId);
		}
		#endregion methods

	}
}
