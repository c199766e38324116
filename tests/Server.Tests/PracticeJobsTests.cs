/*
 * Drives server jobs through a JobsClient bound to the fixture's database id, user 1 and one
 * login, and checks results by reading back what was just written. The RunningServer class fixture
 * and its database are shared by all tests, so a random suffix is put into names, labels and notes
 * to tell this test's data from data left by others. Two tests also open a direct Npgsql
 * connection to the database named after the fixture's id: one inserts an unreadable permissions
 * row, the other reads the change log. The permissions and service-script tests undo their direct
 * changes in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using cz.valvivex.com.EBooking;
using EbookingContract;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Calendars, groups, categories, users and permissions, day notes, configuration and the
    /// service functions against the running server.
    /// </summary>
    public class PracticeJobsTests : IClassFixture<RunningServer>
    {
        private readonly RunningServer server;
        private readonly JobsClient client;
        /// <summary>
        /// The Guid "N" format is 32 hex digits with no hyphens, and the first eight are kept.
        /// xUnit builds a new test class instance for every test, so each test gets its own suffix
        /// and client while the server fixture stays shared.
        /// </summary>
        private readonly string suffix = Guid.NewGuid().ToString("N").Substring(0, 8);

        public PracticeJobsTests(RunningServer server)
        {
            this.server = server;
            client = new JobsClient(server.Dbid, 1, "jdvorakova");
        }

        [Fact]
        public void A_room_calendar_its_group_and_a_category_are_stored_and_read_back()
        {
            // The fixed Id makes every run address the same calendar. Only the suffixed Name tells
            // this run's write apart, and the read-back checks only that.
            var room = new Calendar { Id = new Guid("9b1e2d3c-4a5f-4e6d-8c7b-0a1f2e3d4c5b"), Name = "Ambulance " + suffix, ShortName = "Amb", Abbrev = "AMB", OwnerAisId = $"{client.Dbid}_4242", ResourceType = ResourceType.Room };   // owned by no user of G2
            // null is sent as the original calendar, alongside the user number and computer name
            // that the Set jobs in this file take.
            client.Call("SetCalendar", ("calen", room), ("origCalen", null), ("aisUserId", 1), ("compName", "TESTPC"));
            Assert.Equal(room.Name, client.Call<Calendar>("GetCalendar", ("calendarId", room.Id)).Name);

            var group = new CalendarsGroup { Id = Guid.NewGuid(), Name = "Skupina " + suffix, Descr = "", SelectedCalendars = new[] { room.Id } };
            client.Call("SetCalendarsGroup", ("calendarsGroup", group), ("origCalendarsGroup", null), ("aisUserId", 1), ("compName", "TESTPC"));
            // Single also fails if the group id is missing or listed twice. Assert.Equal on the
            // arrays compares the selected calendar ids element by element.
            Assert.Equal(new[] { room.Id }, client.Call<CalendarsGroup[]>("GetCalendarsGroups").Single(g => g.Id == group.Id).SelectedCalendars);
            client.Call("DeleteCalendarsGroup", ("calendarsGroup", group));
            Assert.DoesNotContain(client.Call<CalendarsGroup[]>("GetCalendarsGroups"), g => g.Id == group.Id);

            var categories = client.Call<Category[]>("GetCategories");
            // Each category is copied into a new object so that relabelling the copy leaves the
            // fetched array as it was. The fetched array is what goes out as origCategs. If the
            // objects were shared, both lists would carry the new label.
            var changed = categories.Select(c => new Category { Id = c.Id, Label = c.Label, AppointmentBackgroundColor = c.AppointmentBackgroundColor, AppointmentFrameColor = c.AppointmentFrameColor, AppointmentTextColor = c.AppointmentTextColor }).ToList();
            // There must be at least one category, or changed[0] throws
            // ArgumentOutOfRangeException.
            changed[0].Label = "Kategorie " + suffix;
            client.Call("SetCategories", ("categories", changed), ("origCategs", categories.ToList()), ("aisUserId", 1), ("compName", "TESTPC"));
            Assert.Equal(changed[0].Label, client.Call<Category[]>("GetCategories").Single(c => c.Id == changed[0].Id).Label);
        }

        [Fact]
        public void A_nurses_permissions_and_avatar_are_kept_for_her()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, 1);
            // The nurse's permissions are built for just the one calendar found for user 1 by the
            // shared helper.
            client.Call("SetUserPermissions", ("aisUserId", "emala"), ("perm", UserPermissions.GetPermissionsForSister(calendarId)));
            var nurse = client.Call<AuthorizedUser[]>("GetAuthUsers").Single(u => u.AuthUserId == "emala");
            Assert.False(nurse.Permissions.AllowEditAllCalendars);
            Assert.Equal(new[] { calendarId }, nurse.Permissions.AllowedEditCalendars);

            // The avatar is the Base64 text of the ASCII bytes of "avatar " plus the suffix, so
            // the exact string can be compared after the round trip.
            var picture = Convert.ToBase64String(Encoding.ASCII.GetBytes("avatar " + suffix));
            client.Call("SetUserAvatar", ("avatarDef", new AvatarDef { DBID = server.Dbid, UserID = "3", Type = AvatarType.CUSTOM_IMAGE, AvatarString = picture }));
            // Single requires the server to return exactly one avatar for user "3".
            var avatar = client.Call<AvatarDef[]>("GetUsersAvatars", ("userids", new[] { "3" })).Single();
            Assert.Equal(picture, avatar.AvatarString);
            Assert.Equal(AvatarType.CUSTOM_IMAGE, avatar.Type);
        }

        [Fact]
        public void A_broken_permissions_row_costs_the_other_users_none_of_theirs()
        {
            var calendarId = AppointmentJobsTests.CalendarOf(client, 1);
            // The database name is "ais" followed by the fixture's Dbid in "N" format, 32 hex
            // digits with no hyphens.
            using (var db = new Npgsql.NpgsqlConnection($"Host=127.0.0.1;Port=12379;Username=ebooking;Password=ebooking;Database=ais{server.Dbid:N}"))
            // the nurse's row is written anew after the broken one, so it is read after it
            using (var cmd = new Npgsql.NpgsqlCommand("INSERT INTO ebooking.permissionsuser VALUES (@dbid, @user, '{broken'); DELETE FROM ebooking.permissionsuser WHERE userid = 'emala'", db))
            {
                cmd.Parameters.AddWithValue("dbid", server.Dbid);
                // Putting the suffix in the user id lets the cleanup in finally delete only this
                // run's broken row.
                cmd.Parameters.AddWithValue("user", "broken-" + suffix);
                db.Open();
                // Both statements run in one batch. The malformed row is inserted and the nurse's
                // row is removed, so the SetUserPermissions call below writes her row after the
                // broken one.
                cmd.ExecuteNonQuery();
                // The try/finally removes the broken row even if an assertion fails. Without it,
                // later GetAuthUsers calls in other tests would keep meeting the row.
                try
                {
                    client.Call("SetUserPermissions", ("aisUserId", "emala"), ("perm", UserPermissions.GetPermissionsForSister(calendarId)));
                    Assert.False(client.Call<AuthorizedUser[]>("GetAuthUsers").Single(u => u.AuthUserId == "emala").Permissions.AllowEditAllCalendars);
                }
                finally
                {
                    // The command keeps its parameters, so @user still holds this run's broken
                    // user id.
                    cmd.CommandText = "DELETE FROM ebooking.permissionsuser WHERE userid = @user";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void A_day_note_is_read_for_its_day_until_deleted()
        {
            var day = AppointmentJobsTests.SomeFutureDay();
            client.Call("SaveNoteToDb", ("dayNote", new DayNote { Date = day, Note = "Porada " + suffix }));

            // Asking for the day and the following day checks both that the note comes back for
            // its own day and, through Single, that nothing comes back for the next day.
            var notes = client.Call<DayNote[]>("GetDaysNotes", ("days", new[] { day, day.AddDays(1) }));
            Assert.Equal("Porada " + suffix, notes.Single().Note);
            client.Call("DeleteNoteFromDb", ("date", day));
            // After the delete, a query for that day alone must return no note.
            Assert.Empty(client.Call<DayNote[]>("GetDaysNotes", ("days", new[] { day })));
        }

        [Fact]
        public void A_users_configuration_is_stored_and_read_back()
        {
            var config = client.Call<XmlElement>("GetConfig", ("userId", "1"), ("computerName", "TESTPC"));
            // A deep clone is edited so that the config as fetched can be sent unchanged as
            // originalConfig.
            var changed = (XmlElement)config.CloneNode(true);
            // The matches are copied to an array first, so removing nodes does not disturb the
            // sequence being enumerated. Any earlier user 1 entry is dropped, leaving exactly one.
            foreach (var old in changed.SelectNodes("user[@id='1']").Cast<XmlNode>().ToArray())
                changed.RemoveChild(old);
            var user = (XmlElement)changed.AppendChild(changed.OwnerDocument.CreateElement("user"));
            user.SetAttribute("id", "1");
            user.AppendChild(changed.OwnerDocument.CreateElement("jobsTest")).InnerText = suffix;

            client.Call("SetConfig", ("config", changed), ("userId", "1"), ("computerName", "TESTPC"), ("originalConfig", config));

            var read = client.Call<XmlElement>("GetConfig", ("userId", "1"), ("computerName", "TESTPC"));
            // The ?. turns a missing node into null, so the test fails on the value comparison
            // rather than with a NullReferenceException.
            Assert.Equal(suffix, read.SelectSingleNode("user[@id='1']/jobsTest")?.InnerText);
        }

        [Fact]
        public void A_service_script_of_the_server_is_listed_and_run_and_an_unknown_one_refused()
        {
            // The script file is written to ServiceScripts under the test's base directory. The
            // test then expects GetServiceScripts to list it by file name.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceScripts");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "jobs-test-" + suffix + ".sql");
            // The first line is a header comment holding the script's description, the type scalar
            // and one parameter named note. The query counts notes whose text equals @note.
            File.WriteAllText(file, "--<script description=\"Poznámky dne\" type=\"scalar\"><param id=\"note\" description=\"Text\"/></script>\n" +
                                    "SELECT count(*)::int FROM ebooking.notes WHERE note = @note\n");
            try
            {
                var day = AppointmentJobsTests.SomeFutureDay();
                // The note carries the suffix, so exactly one note matches the script's parameter
                // and the scalar result is 1.
                client.Call("SaveNoteToDb", ("dayNote", new DayNote { Date = day, Note = "Skript " + suffix }));
                var script = client.Call<ServiceScript[]>("GetServiceScripts").Single(s => s.ScriptFileName == Path.GetFileName(file));
                Assert.Equal("Poznámky dne", script.Name);
                script.Params.Single().Value = "Skript " + suffix;

                Assert.Equal(1, client.Call<int>("ExecuteServiceScript", ("script", script)));
                // With a file name that does not exist in the folder, the same script object must
                // be refused with a ServerFault.
                script.ScriptFileName = "missing-" + suffix + ".sql";
                Assert.Throws<ServerFault>(() => client.Call("ExecuteServiceScript", ("script", script)));
                client.Call("DeleteNoteFromDb", ("date", day));
            }
            finally
            {
                // The script file is deleted even when an assertion fails, so later listings in
                // the shared folder do not include it.
                File.Delete(file);
            }
        }

        [Fact]
        public void A_category_missing_from_the_original_list_is_logged_as_created()
        {
            // The last category is left out of the original list sent to the server, while the
            // changed list keeps all of them. That difference is what should be logged as a
            // creation. This needs at least two categories: with five, the label at index 3
            // changes and the one at index 4 is absent from origCategs.
            var categories = client.Call<Category[]>("GetCategories");
            var changed = categories.Select(c => new Category { Id = c.Id, Label = c.Label, AppointmentBackgroundColor = c.AppointmentBackgroundColor, AppointmentFrameColor = c.AppointmentFrameColor, AppointmentTextColor = c.AppointmentTextColor }).ToList();
            changed[changed.Count - 2].Label = "Kategorie " + suffix;
            client.Call("SetCategories", ("categories", changed), ("origCategs", categories.Take(categories.Length - 1).ToList()), ("aisUserId", 1), ("compName", "TESTPC"));

            using (var db = new Npgsql.NpgsqlConnection($"Host=127.0.0.1;Port=12379;Username=ebooking;Password=ebooking;Database=ais{server.Dbid:N}"))
            using (var cmd = new Npgsql.NpgsqlCommand("SELECT action_type FROM ebooking.change_log WHERE doc_id = @id ORDER BY time_stamp DESC LIMIT 1", db))
            {
                // The change log's doc id is a Guid made by left-padding the category Id's text
                // with zeros to 32 characters. For example, an Id whose text is 7 becomes
                // 00000000-0000-0000-0000-000000000007.
                cmd.Parameters.AddWithValue("id", new Guid(changed.Last().Id.ToString().PadLeft(32, '0')));
                db.Open();
                // Only the newest log row for that id is read (ORDER BY time_stamp DESC LIMIT 1),
                // so earlier rows for the same category are ignored.
                Assert.Equal("Create", cmd.ExecuteScalar());
            }
        }
    }
}
