/*
 * Splits a calendar name into plain and highlighted segments for a search string, matching only at
 * word starts and ignoring case and diacritics. Both strings are stripped of diacritics before
 * matching, while the segment text is cut from the original name at the positions found in the
 * stripped copy, so the returned labels keep their accents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CxLibrary;

namespace EBooking
{
	public class CalendarNameFinder
	{
		public class Match
		{
			public readonly string Label;
			public readonly bool IsMatched;

			public Match(string label, bool isMatched)
			{
				this.Label = label;
				this.IsMatched = isMatched;
			}

			public override string ToString()
			{
				return $"Match: {this.IsMatched}, Label:{this.Label}";
			}
		}

		/// <summary>
		/// Convenience overload that discards the segments and returns only whether the search
		/// matched.
		/// </summary>
		public static bool Find(string calendarName, string searchString)
		{
			Match[] matches;
			return CalendarNameFinder.Find(calendarName, searchString, out matches);
		}

		public static bool Find(string calendarName, string searchString, out Match[] matches)
		{
            var segments = new Queue<Match>();
            // Only leading whitespace is removed; an empty or all-whitespace search returns true
            // with the whole name as a single unmatched segment.
            searchString = searchString.TrimStart();
			if (string.IsNullOrEmpty(searchString))
			{
				segments.Enqueue(new Match(calendarName, false));
                matches = segments.ToArray();
                return true;
			}

			string calendarNameOrig = calendarName;
			calendarName = calendarName.RemoveDiacritics();
			searchString = searchString.RemoveDiacritics();

            // The \b anchor makes a match start at a word boundary. Example: "nov" in "Dr. Novák"
            // matches the stripped "Dr. Novak" at index 4, length 3, giving segments "Dr. " plain,
            // "Nov" highlighted and "ák" plain.
            var searchRegex = new Regex($@"\b{Regex.Escape(searchString)}", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
            var collSearchStrings = searchRegex.Matches(calendarName);
            var matched = collSearchStrings.Count > 0;

            int startofset = 0;
			foreach (System.Text.RegularExpressions.Match m in collSearchStrings)
			{
				//get string before occurence
				if (m.Index > startofset)
				{
					var labelWithoutChanges = calendarNameOrig.Substring(startofset, m.Index - startofset);
					segments.Enqueue(new Match(labelWithoutChanges, false));
				}

				var highlited = calendarNameOrig.Substring(m.Index, m.Length);
				segments.Enqueue(new Match(highlited, true));
                startofset = m.Index + m.Length;
			}

			// Equivalent to startofset < length, so a trailing plain segment is added only when
			// text remains after the last match.
			if ((calendarName.Length - 1) > (startofset - 1))
			{
				var labelEnd = calendarNameOrig.Substring(startofset, calendarName.Length - startofset);
				segments.Enqueue(new Match(labelEnd, false));
			}
            matches = segments.ToArray();
			return matched;
		}
	}
}
