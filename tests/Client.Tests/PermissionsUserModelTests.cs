/*
 * Checks the permissions tab's model without a server: a fake server supplies one authorized user
 * and records every permission save. The test selects the logged user, picks a calendar in the
 * read picker and saves, then inspects what the fake recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cz.valvivex.com.EBooking;
using EBooking;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The permissions tab's model without a server: calendars chosen in a picker are saved with the user's permissions.
    /// </summary>
    public class PermissionsUserModelTests
    {
        /// <summary>
        /// The fake server's user id matches AisAuthUserId, so selecting the logged user finds this
        /// user, and GetAllCalendars returns nothing, so the saved calendar can only come from the
        /// picker.
        /// </summary>
        private class Server : IPermissionsServer
        {
            public readonly AuthorizedUser User = new AuthorizedUser { AuthUserId = "a1", Name = "Dvořáková", Permissions = UserPermissions.GetNewUserPermissions() };
            public readonly List<KeyValuePair<string, UserPermissions>> Saved = new List<KeyValuePair<string, UserPermissions>>();
            public string AisAuthUserId => "a1";
            public string AisUserId => "1";
            public int AnimationTime => 0;
            public List<Calendar> GetAllCalendars() => new List<Calendar>();
            public List<AuthorizedUser> GetAuthUsers() => new List<AuthorizedUser> { User };
            public void SetUserPermissions(IEnumerable<KeyValuePair<string, UserPermissions>> permisions) => Saved.AddRange(permisions);
        }

        [Fact]
        public void Calendars_chosen_in_the_read_picker_are_saved_as_the_users_allowed_read_calendars()
        {
            var server = new Server();
            var calendar = new Calendar { Id = Guid.NewGuid(), Name = "Ordinace" };
            // The model is disposed right after saving; the recorded save is checked afterwards.
            using (var model = new PermissionsUserModel(server))
            {
                model.SelectLoggedUser();
                model.ReadCalendarsModel.SetSelectedCalendars(new List<object> { calendar });
                model.SavePermissions();
            }

            // Single fails unless exactly one permission entry was saved, keyed by the user's auth
            // id.
            var saved = server.Saved.Single();
            Assert.Equal("a1", saved.Key);
            Assert.Equal(new[] { calendar.Id }, saved.Value.AllowedReadCalendars);
        }
    }
}
