/*
 * Helpers for eServices data: they pull contacts out of an appointment's XML entries and turn a
 * set of week numbers into a compact interval string. ValidOnToString sorts and merges the numbers
 * with WeekIdsToIntervals and joins the intervals with commas. When the result is longer than 100
 * characters, it is replaced with an SHA-1 hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using cz.valvivex.com.EBooking;

// ReSharper disable once CheckNamespace

namespace EBookingServer
{
	public class EservicesToolbox
	{
		/// <summary>
		/// Lazy. Each entry in EsAppointments can yield up to three contacts, in the order email,
		/// mobile, home phone, and blank values are skipped.
		/// </summary>
		public static IEnumerable<Contact> ReadContactsFromEsAppointment(Appointment appointment)
		{
			if (appointment.EsAppointments != null)
			{
				foreach (XmlElement esApp in appointment.EsAppointments)
				{
					var email = ExtractElement(esApp, "emailaddress");
					if (!string.IsNullOrWhiteSpace(email))
					{
						yield return new Contact { Type = ContactType.PersonalEmail, ContactValue = email };
					}

					var mobile = ExtractElement(esApp, "mobilenumber");
					if (!string.IsNullOrWhiteSpace(mobile))
					{
						yield return new Contact { Type = ContactType.PersonalMobile, ContactValue = mobile };
					}

					var phone = ExtractElement(esApp, "phonenumber");
					if (!string.IsNullOrWhiteSpace(phone))
					{
						yield return new Contact { Type = ContactType.HomePhone, ContactValue = phone };
					}
				}
			}
		}

		public static string ValidOnToString(int[] validOns)
		{
			// Example: {3, 1, 2, 5, 8, 7} gives "1-3,5-5,7-8", and an empty array gives "".
			return convertToEsShortId(string.Join(",", WeekIdsToIntervals(validOns)));
		}

		/// <summary>
		/// Each run of consecutive numbers becomes one interval, and a lone number becomes an
		/// interval with equal ends. Trace for 1,2,3,5: first is 1, the inner loop keeps going
		/// while each value equals expected (2, then 3) and breaks at 5, so it yields 1-3. It then
		/// restarts with first set to 5 and yields 5-5 when the sequence ends.
		/// </summary>
		public static IEnumerable<ValidOnInterval> WeekIdsToIntervals(IEnumerable<int> validons)
		{
			var orderedIntervals = validons
				.OrderBy(weeknumber => weeknumber)
				.Distinct();

			var enumerator = orderedIntervals.GetEnumerator();
			var next = enumerator.MoveNext();
			if (next)
			{
				var first = enumerator.Current;
				do
				{
					int last;
					var expected = first + 1;
					while (true)
					{
						last = enumerator.Current;
						next = enumerator.MoveNext();
						if (!next || enumerator.Current != expected)
						{
							break;
						}
						expected++;
					}

					yield return new ValidOnInterval(first, last);

					if (next)
					{
						first = enumerator.Current;
					}
				} while (next);
			}
		}

		private static string convertToEsShortId(string id)
		{
			// Strings of up to 100 characters pass through unchanged. Longer ones become the hash
			// bytes written as dash-separated hex pairs, which is 59 characters for SHA-1's 20
			// bytes.
			if (!string.IsNullOrWhiteSpace(id) && id.Length > 100)
			{
				var data = Encoding.UTF8.GetBytes(id);

				using (var shaM = new SHA1Managed())
				{

					return BitConverter.ToString(shaM.ComputeHash(data));
				}
			} else
			{
				return id;
			}
		}

		private static string ExtractElement(XmlElement esApp, string elementName)
		{
			string str = null;
			// The path is relative to the entry, so only the named element under a direct patient
			// child is read. Missing or blank text gives null; otherwise the text is returned
			// trimmed.
			var el = (esApp.SelectSingleNode("patient/" + elementName) as XmlElement);
			if (el != null && !string.IsNullOrWhiteSpace(el.InnerText))
			{
				str = el.InnerText.Trim();
			}

			return str;
		}

		public class ValidOnInterval
		{
			public int First;
			public int Last;

			public ValidOnInterval(int first, int last)
			{
				First = first;
				Last = last;
			}
			public override string ToString()
			{
				return $"{First}-{Last}";
			}
		}

	}
}
