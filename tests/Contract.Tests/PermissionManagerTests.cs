/*
 * Checks PermissionManager.IsUserInRole against in-memory stubs. Ask puts a caller's auth user id
 * and AIS type into a Caller, hands it with a Server stub to the manager and returns the
 * PermissionResponse. Each test changes only Server.Users and the permissions of the user it holds
 * before asking again.
 */
using System;
using cz.valvivex.com.EBooking;
using EbookingContract;
using valvivex.lib.evrovio;
using valvivex.lib.service;
using Xunit;

namespace Contract.Tests
{
    public class PermissionManagerTests
    {
        private class Caller : ILoginInfo, IEvrovioInvokerCore2
        {
            public Guid AisDbId { get; set; }
            public int AisUserId { get; set; }
            public string AisAuthUserId { get; set; }
            public string CompName { get; set; }
            public string ClientId { get; set; }
            public string G2ExtendedInfo { get; set; }
            public string AisType { get; set; }
            public string AisUrl { get; set; }
        }

        /// <summary>
        /// Only Users varies between tests; the user and working-hour lookups always answer with
        /// empty arrays.
        /// </summary>
        private class Server : IPermissionManagerDataManagerServer
        {
            public AuthorizedUser[] Users = new AuthorizedUser[0];
            public AuthorizedUser[] GetAuthUsersInternal() { return Users; }
            public User[] GetUsersInternal(int aisUserId, string compName) { return new User[0]; }
            public TimeSegment[] GetWorkingHours(DateSegmentRef[] dateSegments) { return new TimeSegment[0]; }
        }

        private static PermissionResponse Ask(Server server, string authUserId, string aisType, PermissionRole role)
        {
            var caller = new Caller { AisAuthUserId = authUserId, AisType = aisType };
            // Every other argument is null or Guid.Empty, so the outcome rests on the caller, the
            // role and the user list alone.
            return new PermissionManager().IsUserInRole(null, server, caller, role, null, null, Guid.Empty);
        }

        [Fact]
        public void Unknown_user_is_refused_except_the_PC_DOKTOR_administrator()
        {
            var server = new Server();
            var r = Ask(server, "7", "MEDICUS", PermissionRole.Contributor);
            Assert.False(r.Successful);
            Assert.False(string.IsNullOrEmpty(r.ErrorMessage));
            // The same empty user list that refuses id 7 lets id 0 with AIS type pcdoktor through.
            Assert.True(Ask(server, "0", "pcdoktor", PermissionRole.Contributor).Successful);
        }

        [Fact]
        public void Read_only_and_forbidden_activity_definition_are_refused()
        {
            var user = new AuthorizedUser { AuthUserId = "7", Permissions = new UserPermissions() };
            var server = new Server { Users = new[] { user } };

            // With default permissions the activity role is granted. Each flag below is set before
            // the next Ask, and the last check asks for Contributor with read-only mode on.
            Assert.True(Ask(server, "7", "MEDICUS", PermissionRole.ActivityAndCategoriesContributor).Successful);
            user.Permissions.ForbidDefineActivityCategories = true;
            Assert.False(Ask(server, "7", "MEDICUS", PermissionRole.ActivityAndCategoriesContributor).Successful);
            user.Permissions.ReadOnlyMode = true;
            Assert.False(Ask(server, "7", "MEDICUS", PermissionRole.Contributor).Successful);
        }
    }
}
