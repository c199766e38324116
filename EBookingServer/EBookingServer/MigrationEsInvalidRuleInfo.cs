/*
 * Describes one invalid working-hours rule found during migration. It writes the rule as an
 * invalidrule XML element with one day child per DayOfWeeks entry.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Linq;
using System.Xml.Linq;

namespace EBookingServer
{
	internal class MigrationEsInvalidRuleInfo
	{
		#region prop

		public Calendar Calendar { get; set; }

		public DayOfWeekInIdentifier[] DayOfWeeks { get; set; }

		public DateTime RuleStartDate { get; set; }

		public WHRuleType RuleType { get; set; }

		#endregion prop

		#region public

		public XElement ToXelement()
		{
			return new XElement("invalidrule",
				new XElement("calendarName", Calendar.Name),
				new XElement("calendarId", Calendar.Id),
				new XElement("startDate", RuleStartDate.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture)),
				new XElement("ruleType", RuleType.ToString()),
				new XElement("days",
					from d in DayOfWeeks
					select new XElement("day", d.ToString())
				)

			);
		}

		#endregion public
	}
}
