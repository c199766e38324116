/*
 * Builds a one-line display label for a patient, made of the name, academic titles placed before
 * or after it, and optionally a birth number or birth date. BuildLabel uses ForeName and SureName
 * with the DegreePref and DegreeSuf arrays when the configuration fixes a name order. Otherwise it
 * parses the free-text Name with GetFormatedNameWithDegrees. Title recognition in every parser
 * relies on three static arrays read at the same index. Birth dates come either from a Birthday
 * field or from TryGetBirthdayFromRc applied to the output of GetFormatedRc.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ServiceModel;
using cz.valvivex.com.EBooking;
using System.Diagnostics;
using System.Linq;

namespace CxLibrary
{
	public class Patient
	{
		/// <summary>
		/// Upper-cased match keys with dots removed; entry i pairs with allowedTitlesFullFormat[i]
		/// for display and isTitlePrefix[i] for placement.
		/// </summary>
		private static string[] allowedTitles = {"mudr", "mvdr", "rndr", "judr", "thdr", "phdr", "peaddr", "mddr", "msdr", "icdr", "pharmdr", "rsdr", "rcdr", "rtdr"
											 , "dr", "dis", "bc", "bca", "mgr", "mga", "ing", "doc", "prof", "phd", "thd", "csc", "drsc", "dsc", "akad"};
		private static string[] allowedTitlesFullFormat = {"MUDr.", "MVDr.", "RNDr.", "JUDr.", "THDr.", "PhDr.", "PeaDr.", "MDDr.", "MSDr.", "ICDr.", "PharmDr.", "RSDr.", "RCDr.", "RTDr."
														  , "Dr.", "Dis.", "Bc.", "BcA.", "Mgr.", "MgA.", "Ing.", "doc.", "prof.", "Ph.D.", "Th.D.", "CSc.", "DrSc.", "DSc", "akad.Dr."
														  , "MUDr.", "MVDr.", "RNDr.", "JUDr.", "THDr.", "PhDr.", "PeaDr.", "MDDr."
														  , "MSDr.", "ICDr.", "PharmDr.", "RSDr.", "RCDr.", "RTDr.", "Dis.", "Bc.", "BcA.", "Mgr.", "MgA.", "Ing.", "doc.", "prof.", "Ph.D."
														  , "Th.D.", "CSc.", "DrSc.", "DSc", "akad."};
		/// <summary>
		/// The first 23 keys (up to "prof") are placed before the name; "phd" through "akad" are
		/// placed after it.
		/// </summary>
		private static bool[] isTitlePrefix = {true, true, true, true, true, true, true, true, true, true, true, true, true, true
											 , true, true, true, true, true, true, true, true, true, false, false, false, false, false, false};

		public static string BuildLabel(CalendarCntl.Contract.IPatient pac, cz.valvivex.com.EBooking.IAppointmentConfig appointmentConfig, bool includeRc = true, bool BirthDayInsteadBirthNumber = false)
		{
			string pacName;
			bool forceDegreeToSuffix = false;
			// When there is no config or the order is null, control goes to the free-text Name
			// branch, even if ForeName and SureName are filled.
			bool? forenameFirst = null;
			if (appointmentConfig != null)
			{
				forceDegreeToSuffix = appointmentConfig.AppointmentLabelForceDegreeToSuffix.HasValue && appointmentConfig.AppointmentLabelForceDegreeToSuffix.Value;
				forenameFirst = appointmentConfig.AppointmentLabelForenameFirst;
			}

			string pacForeName = string.Empty;
			string pacSureName = string.Empty;
			//popisek z vlastnosti degreePref, degreeSuf
			string pacDegreePref = string.Empty;
			string pacDegreeSuf = string.Empty;

			pacForeName = pac.ForeName;
			pacSureName = pac.SureName;
			if (pac.DegreePref != null && pac.DegreePref.Length > 0)
			{
				// A degree array such as ["MUDr.", "MVDr."] becomes "MUDr. MVDr.".
				pacDegreePref = string.Join(" ", pac.DegreePref);
				pacDegreePref = pacDegreePref.Trim();
			}

			if (pac.DegreeSuf != null && pac.DegreeSuf.Length > 0)
			{
				pacDegreeSuf = string.Join(" ", pac.DegreeSuf);
				pacDegreeSuf = pacDegreeSuf.Trim();
			}

			if (forenameFirst.HasValue && forenameFirst.Value && !string.IsNullOrEmpty(pacForeName) && !string.IsNullOrEmpty(pacSureName))
			{
				// Titles are taken from the full Name only when the structured list is empty. For
				// example, a Name of "MUDr. Jan Novák Ph.D." with an empty DegreeSuf gives the
				// suffix "Ph.D.".
				if (string.IsNullOrEmpty(pacDegreePref))
				{
					pacDegreePref = GetDegreePrefixFromFullName(pac.Name);
				}

				if (string.IsNullOrEmpty(pacDegreeSuf))
				{
					pacDegreeSuf = GetDegreeSuffixFromFullName(pac.Name);
				}

				pacName = string.Format("{0} {1}", pacForeName, pacSureName);
				pacName = attachTitle(forceDegreeToSuffix, pacDegreePref, pacDegreeSuf, pacName);
			}
			else if (forenameFirst.HasValue && !forenameFirst.Value && !string.IsNullOrEmpty(pacForeName) && !string.IsNullOrEmpty(pacSureName))
			{
				if (string.IsNullOrEmpty(pacDegreePref))
				{
					pacDegreePref = GetDegreePrefixFromFullName(pac.Name);
				}

				if (string.IsNullOrEmpty(pacDegreeSuf))
				{
					pacDegreeSuf = GetDegreeSuffixFromFullName(pac.Name);
				}

				pacName = string.Format("{0} {1}", pacSureName, pacForeName);
				pacName = attachTitle(forceDegreeToSuffix, pacDegreePref, pacDegreeSuf, pacName);
			}
			else // pokud nemam pac.ForeName a pac.SureName resim rozdeleni dle pac.Name
			{
				// Used when a name part is missing or no order is configured, so titles and casing
				// come only from the free-text Name.
				pacName = GetFormatedNameWithDegrees(pac.Name, forceDegreeToSuffix);
			}

			if (includeRc)
			{
				if (BirthDayInsteadBirthNumber)
				{
					// In birth-date mode a stored Birthday wins; otherwise the date is derived
					// from the birth number. If neither is usable, the name is returned untrimmed.
					if (pac is cz.valvivex.com.EBooking.Patient && ((cz.valvivex.com.EBooking.Patient)pac).Birthday.HasValue)
					{//Date of birth is shown in the patient field instead of the birth number
						pacName = string.Format("{0} {1}", pacName.Trim(), ((cz.valvivex.com.EBooking.Patient)pac).Birthday.Value.ToString("dd.MM.yyyy"));
					}
					else
					{
						// Dots are removed before the length check, so "855215.123" counts as 9
						// characters.
						if (!string.IsNullOrWhiteSpace(pac.Rc) && pac.Rc.Replace(".", "").Length >= 9)
						{
							DateTime birthDay;
							if (TryGetBirthdayFromRc(GetFormatedRc(pac.Rc), out birthDay))
							{
								pacName = string.Format("{0} {1}", pacName.Trim(), birthDay.ToString("dd.MM.yyyy"));
							}
							else
							{
								pacName = pacName.Trim();
							}
						}
					}
				}
				else
				{//If RC is empty then give info about birthday instead
					// In the default mode the formatted birth number is shown, and the stored
					// Birthday is used only when the birth number is missing or shorter than 9
					// characters.
					if (!string.IsNullOrWhiteSpace(pac.Rc) && pac.Rc.Replace(".", "").Length >= 9)
					{
						pacName = string.Format("{0} {1}", pacName.Trim(), GetFormatedRc(pac.Rc));
					}
					else if (pac is cz.valvivex.com.EBooking.Patient && ((cz.valvivex.com.EBooking.Patient)pac).Birthday.HasValue)
					{
						pacName = string.Format("{0} {1}", pacName.Trim(), ((cz.valvivex.com.EBooking.Patient)pac).Birthday.Value.ToString("dd.MM.yyyy"));
					}
				}
			}

			return pacName;
		}

		/// <summary>
		/// Puts a slash after the sixth character when the trimmed value has no slash and 7 to 10
		/// characters, e.g. "8001011234" becomes "800101/1234". Other values are only trimmed.
		/// </summary>
		public static string GetFormatedRc(string rc)
		{
			string formatedRc = rc.Trim();
			if (!string.IsNullOrEmpty(formatedRc) && !formatedRc.Contains("/") && formatedRc.Length >= 7 && formatedRc.Length <= 10)
			{
				formatedRc = string.Format("{0}/{1}", formatedRc.Substring(0, 6), formatedRc.Substring(6));
			}
			return formatedRc;
		}

		public static bool TryGetBirthdayFromRc(string rc, out DateTime birthDay)
		{
			bool result = false;
			birthDay = DateTime.MinValue;
			try
			{
				int year = int.Parse(rc.Substring(0, 2));
				// Two-digit years above the current year minus 2000, or any value with exactly 9
				// digits, go to the 1900s. Example: "855215/123" has 9 digits, giving year 1985,
				// month 52-50=2 and day 15, so 15 Feb 1985.
				if (year > DateTime.Now.Year - 2000 || rc.Count(char.IsDigit) == 9)
				{
					year = 1900 + year;
				}
				else
				{
					year = 2000 + year;
				}

				int month = int.Parse(rc.Substring(2, 2));
				if (month >= 50)
				{
					month = month - 50;
				}
				if (month >= 20)
				{
					month = month - 20;
				}

				int day = int.Parse(rc.Substring(4, 2));
				birthDay = new DateTime(year, month, day);
				result = true;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("Error by TryGetBirthdayFromRc. {0}|{1}", rc, ex.Message));
			}
			return result;
		}

		/// <summary>
		/// Null titles become empty, and the outer Trim drops the spaces left by an empty prefix or
		/// suffix. When forced, the result is name, prefix, suffix; otherwise it is prefix, name,
		/// suffix.
		/// </summary>
		private static string attachTitle(bool forceDegreeToSuffix, string titlePref, string titleSuf, string pacName)
		{
			titlePref = titlePref ?? string.Empty; titleSuf = titleSuf ?? string.Empty;
			if (forceDegreeToSuffix)
			{
				pacName = string.Format("{0} {1} {2}", pacName, titlePref, titleSuf).Trim();
			}
			else
			{
				pacName = string.Format("{0} {1} {2}", titlePref, pacName, titleSuf).Trim();
			}
			return pacName;
		}

		private static string GetFormatedNameWithDegrees(string fName, bool forceDegreesToEnd)
		{
			List<string> prefixList = new List<string>();
			List<string> suffixList = new List<string>();
			string formatedName = string.Empty;

			// Dots are stripped below, so runs of two or more dots are first replaced by "%%%" to
			// survive as a marker.
			fName = Regex.Replace(fName, @"\.{2,}", @"%%%");

			var name = fName.ToUpper().Replace(".", string.Empty);
			foreach (string itm in name.Split(' '))
			{
				for (int i = 0; i < allowedTitles.Length; i++)
				{
					if (itm.Equals(allowedTitles[i].ToUpper()))
					{
						if (isTitlePrefix[i])
						{
							prefixList.Add(allowedTitlesFullFormat[i]);
						}
						else
						{
							suffixList.Add(allowedTitlesFullFormat[i]);
						}
						// Only the first whole-word occurrence of the matched key is removed, so a
						// title that is repeated is collected once per token.
						name = new Regex(string.Format(@"\b{0}\b", allowedTitles[i].ToUpper())).Replace(name, string.Empty, 1);
					}
				}
			}

			name = name.Trim();
			name = Regex.Replace(name, @"\s+", " "); //nahrazeni vice mezer za jednu protoze jinak vsechny mezery vidi jako data
			List<string> re = name.Split(' ').ToList();
			foreach (string itm in re)
			{
				if (itm.Trim().Length > 0)
				{
					// The words are already upper-cased here because the whole name was
					// upper-cased for matching.
					formatedName += EbookingContract.StringExtensions.FirstCharToUpper(itm + " ");
				}
			}

			formatedName = attachTitle(forceDegreesToEnd, string.Join(" ", prefixList), string.Join(" ", suffixList), formatedName.Trim());
			//dots are deleted, so if there are more than one after each other then these get restored
			formatedName = Regex.Replace(formatedName, @"%{2,}", @"...");

			return formatedName;
		}

		/// <summary>
		/// Returns the prefix titles in the order they appear in the name, repeats included, or an
		/// empty string if there are none. GetDegreeSuffixFromFullName mirrors this for suffix
		/// titles.
		/// </summary>
		private static string GetDegreePrefixFromFullName(string fullName)
		{
			List<string> prefixList = new List<string>();
			var patientName = fullName.ToUpper().Replace(".", string.Empty);
			foreach (string itm in patientName.Split(' '))
			{
				for (int i = 0; i < allowedTitles.Length; i++)
				{
					if (itm.Equals(allowedTitles[i].ToUpper()) && isTitlePrefix[i])
					{
						prefixList.Add(allowedTitlesFullFormat[i]);
					}
				}
			}

			return string.Join(" ", prefixList);
		}

		private static string GetDegreeSuffixFromFullName(string fullName)
		{
			List<string> suffixList = new List<string>();
			var patientName = fullName.ToUpper().Replace(".", string.Empty);
			foreach (string itm in patientName.Split(' '))
			{
				for (int i = 0; i < allowedTitles.Length; i++)
				{
					if (itm.Equals(allowedTitles[i].ToUpper()) && !isTitlePrefix[i])
					{
						suffixList.Add(allowedTitlesFullFormat[i]);
					}
				}
			}

			return string.Join(" ", suffixList);
		}
	}
}
