/*
 * Checks, without a mail program, how the client builds a mailto link and the trigger line of a
 * calendar reminder. Each test builds its object directly and inspects its text output.
 */
using System;
using System.Linq;
using dorvodor;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The e-mail pieces of the client without a mail program: the mailto link and the reminder of the attached calendar.
    /// </summary>
    public class EmailTests
    {
        [Fact]
        public void A_subject_with_an_ampersand_stays_whole_in_the_mailto_link()
        {
            var email = new Email { Recipients = new[] { "jan.novak@firma.cz" }, Subject = "Objednávka: kontrola & odběr", Body = "Dobrý den" };
            var url = new MailtoSender().CreateMailtoCommand(email).ToString();
            // The query is split on '&', so the subject would be cut at its own ampersand unless
            // the link escapes it.
            var subject = url.Substring(url.IndexOf('?') + 1).Split('&').Single(p => p.StartsWith("subject=")).Substring("subject=".Length);
            Assert.Equal(email.Subject, Uri.UnescapeDataString(subject));
        }

        [Fact]
        public void A_reminder_eight_days_before_the_appointment_is_written_in_days()
        {
            // Eight days are written as a day count, P8D, in the trigger line.
            Assert.Contains("TRIGGER:-P8D" + Environment.NewLine, new VAlarm(TimeSpan.FromDays(8), "Objednávka", null).ToString());
        }

        [Fact]
        public void A_reminder_at_the_start_of_the_appointment_has_a_zero_duration()
        {
            // A zero offset is written as PT0S, not as an empty duration.
            Assert.Contains("TRIGGER:-PT0S" + Environment.NewLine, new VAlarm(TimeSpan.Zero, "Objednávka", null).ToString());
        }
    }
}
