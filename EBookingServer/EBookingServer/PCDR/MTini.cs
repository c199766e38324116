/*
 * Reads one section of a Windows-1250 INI file into an MTree, splitting each key into up to four
 * dot-separated parts stored upper-cased. GET reads line by line: PrsLn classifies a line, PrsSLn
 * splits key from value at the first lone '=', and PrsKey splits the key at lone '.' characters. A
 * doubled '.' or '=' escapes that character inside a name; fndEq skips such pairs, decKey undoes
 * them, and encKey and BldKey produce them. Positions are 1-based throughout, E taking an
 * inclusive start and stop and F returning the position after a match or 0.
 */
using System;
using System.IO;
using System.Text;

namespace EBookingServer.PCDR
{
	public class MTini
	{
		public static void BldKey_TEST()
		{
			BldKey("DATABAZE", "DATA", "UCI", null);
			BldKey(".", "=", "x.=", null);
		}

		public static void dupC_TEST()
		{
			dupC(".", '.');
			dupC("..", '.');
			dupC("ahoj.cau.", '.');
		}

		/// <summary>
		/// Returns 1 once any value from the section was set, and 0 if the section was absent or
		/// held no keys. Otherwise it returns a negative code with a Czech message in ERR: -1
		/// missing file, -3 open failed, -4 bad line, -5 no lone '=', -6 empty key part. Values set
		/// before an error stay in VALUE.
		/// </summary>
		public static int GET(ref string ERR, string section, MTree VALUE, string file)
		{
			int RES = 0;

			// Each section header is upper-cased too before comparing, so the match ignores case.
			section = section.ToUpper();

			// line numer cesty
			int LINE = 0;
			int RC;
			int DC;
			string LN;

			// pokud NEexistuje INI soubor souboru
			bool iniExist = System.IO.File.Exists(file);
			try
			{
				iniExist = System.IO.File.Exists(file);
			}
			catch (Exception e)
			{
				RES = -2;
				ERR = "Selhalo nalezeni ini souboru " + file + " r:" + e.ToString();
			}

			if (iniExist && (RES >= 0))
			{
				// otevri soubor
				StreamReader f = null;
				try
				{
					f = new StreamReader(file, Encoding.GetEncoding(1250));
				}
				catch (Exception e)
				{
					RES = -3;
					ERR = "Selhalo otevření ini souboru " + file + " r:" + e.ToString();
				}

				if (f != null)
				{
					using (f)
					{
						// Null until the first header, so keys above any header are never read;
						// each later key line belongs to the most recent header, and a section
						// appearing twice is read twice.
						string ACT_SECT = null;

						while ((LN = f.ReadLine()) != null)
						{
							LINE++;

							RC = PrsLn(LN, out string S0, out string S1);

							// chybna struktura ini
							if (RC < 0)
							{
								RES = -4;
								if (RC == -1)
								{
									ERR = "Neukončená sekce na řádku " + LINE + " - " + LN;
									break;
								}
								else
								{
									ERR = "Chybný formát ini na řádku " + LINE + " - " + LN;
									break;
								}
							}

							// akcni sekce vytazena na RETEZEN
							if (RC == 2)
								ACT_SECT = S0;

							// je tohle akcni sekce?
							if ((ACT_SECT != null) && (ACT_SECT.ToUpper() == section))
								if (RC == 3)
								{
									int SC = PrsSLn(S1, out string KEY, out string VAL);
									if (SC < 0)
									{
										RES = -5;
										if (SC == -1)
										{
											ERR = "Očekávána řádek ve tvaru jmeno=hodnota. Nenaleze na znak '=' na řádku " + LINE + " - " + LN;
											break;
										}
										else
										{
											ERR = "Chybný formát ini (jmeno=hodnota) na řádku " + LINE + " - " + LN;
											break;
										}
									}


									// zpracuj key a ziskej z nej dilci klice
									DC = PrsKey(KEY, out string k0, out string k1, out string k2, out string k3);
									// DC is the number of key parts, 1 to 4, or minus the index of
									// the first empty part.
									if (DC < 0)
									{
										RES = -6;
										ERR = (-1 * DC) + ". část jména klíče je text o nulové délce: " + LINE + " - " + LN;
										break;
									}

									if (DC > 0)
									{
										// Only the key parts are upper-cased; the value is stored
										// as read.
										RES = 1;
										// nastav hodnotu
										if (DC == 1)
											VALUE.SET(VAL, k0.ToUpper());

										if (DC == 2)
											VALUE.SET(VAL, k0.ToUpper(), k1.ToUpper());

										if (DC == 3)
											VALUE.SET(VAL, k0.ToUpper(), k1.ToUpper(), k2.ToUpper());

										if (DC == 4)
											VALUE.SET(VAL, k0.ToUpper(), k1.ToUpper(), k2.ToUpper(), k3.ToUpper());
									}
								}
						}
					}
				}
			}
			else
			{
				ERR = "Nenalezen soubor ini " + file;
				RES = -1;
			}

			return RES;
		}


		public static void GET_TEST()
		{
			MTree puv = new MTree();
			string err = null;

			GET(ref err, "test", puv, @"c:\Program Files\Micronetics\MSMWS\Program\doktor.ini");

			puv.GET("VERSION");
			puv.GET("NETTYPE");
			puv.GET("DATABASE", "PRACOVNI", "LOCAL", "PATH");
			puv.GET("DATABASE", "DATA", "LOCAL", "PATH");
		}

		public static void TEST()
		{
			E_TEST();
			undupC_TEST();
			dupC_TEST();
			BldKey_TEST();
			fndEq_TEST();
			PrsKey_TEST();
			PrsSLn_TEST();
			PrsLn_TEST();
			GET_TEST();
		}

		public static void undupC_TEST()
		{
		}

		/// <summary>
		/// Joins the encoded parts with '.', stopping at the first null or empty one:
		/// BldKey("DATABAZE", "DATA", "UCI", null) gives DATABAZE.DATA.UCI.
		/// </summary>
		private static string BldKey(string s0, string s1, string s2, string s3)
		{

			StringBuilder RET = new StringBuilder();

			if (s0 != null && s0.Length > 0)
			{
				RET.Append(encKey(s0));
				if (s1 != null && s1.Length > 0)
				{
					RET.Append('.');
					RET.Append(encKey(s1));
					if (s2 != null && s2.Length > 0)
					{
						RET.Append('.');
						RET.Append(encKey(s2));
						if (s3 != null && s3.Length > 0)
						{
							RET.Append('.');
							RET.Append(encKey(s3));
						}
					}
				}
			}

			return RET.ToString();

		}

		private static string decKey(string s)
		{
			s = undupC(s, '.');
			s = undupC(s, '=');

			return s;
		}

		/// <summary>
		/// Doubles every c, so "ahoj.cau." becomes "ahoj..cau..".
		/// </summary>
		private static string dupC(string s, char c)
		{

			return s.Replace(new string(c, 1), new string(c, 2));

		}

		private static string E(string s, int start)
		{
			return E(s, start, start);
		}

		/// <summary>
		/// Returns characters from 1-based start through stop inclusive, clamping stop to the
		/// length: E("123", 1, 10) is "123". A start past the end or a stop below start gives "".
		/// </summary>
		private static string E(string s, int start, int stop)
		{
			string RET;
			if (s.Length >= start && stop >= start)
			{

				if (stop > s.Length)
				{
					stop = s.Length;
				}

				RET = s.Substring(start - 1, (stop - start) + 1);
			}
			else
			{
				RET = "";
			}

			return RET;
		}

		private static string encKey(string s)
		{
			s = dupC(s, '.');
			s = dupC(s, '=');

			return s;
		}

		private static void E_TEST()
		{
			string s = E("123", 1);
			s = E("123", 2);

			s = E("123", 2, 2);
			s = E("123", 1, 3);
			s = E("123", 1, 10);

		}

		private static int F(string s, char c, int begin)
		{
			return F(s, new string(c, 1), begin);
		}

		// najde znak ve tvaru ^znak$ ve vrati pozici prvniho znaku za znakem
		private static int F(string s, string sub, int begin)
		{

			// IndexOf is 0-based, hence begin - 1; the result is the 1-based position after the
			// match, so F("a]b", "]", 1) is 3, and 0 means not found.
			begin = s.IndexOf(sub, begin - 1);

			if (begin == -1)
			{
				begin = 0;
			}
			else
			{
				begin += 1 + sub.Length;
			}

			return begin;
		}

		private static int F(string s, string sub)
		{
			return F(s, sub, 1);
		}

		private static int F(string s, char c)
		{
			return F(s, c, 1);
		}

		private static int fndEq(string s, char c)
		{
			return fndEq(s, c, 1);
		}

		/// <summary>
		/// SING holds a candidate: a match right after it marks a doubled pair and clears it, while
		/// a farther match ends the search. For "a..b.c" and '.', the pair at 2-3 is skipped and
		/// the result is 6, the position after the lone dot.
		/// </summary>
		private static int fndEq(string s, char c, int pos)
		{
			int SING = 0;

			while (true)
			{

				// poledni najdi dalsi
				pos = F(s, c, pos);

				// konec -> zadne rovnitko nenalezeno
				if ((pos == 0) || (SING > 0) && ((pos - SING) > 1))
					break;

				// singleton konec
				if (SING > 0)
				{
					SING = 0;
				}
				else
				{
					SING = pos;
				}
			}

			return SING;
		}

		private static void fndEq_TEST()
		{
			fndEq("..", '.');
			fndEq("...", '.');
			fndEq(".", '.');
			fndEq("a.", '.');
			fndEq("a..", '.');
			fndEq("a.b..", '.', 3);
			fndEq("a.b...", '.', 3);
		}

		/// <summary>
		/// Each part runs from epos to the character before the next lone '.', or to the end. For
		/// DATA.LOCAL.PATH, fndEq returns 6 and then 12, giving DATA, LOCAL and PATH with result 3.
		/// "x." yields an empty second part and -2, and text after a fourth lone '.' is dropped.
		/// </summary>
		private static int PrsKey(string key, out string S0, out string S1, out string S2, out string S3)
		{
			int RET;
			int bpos;
			int epos;

			S3 = null; S0 = S1 = S2 = null;

			bpos = 1;
			epos = 1;

			// sekce
			bpos = fndEq(key, '.', bpos);

			// pokud je to posledni hodnota, nebude tam oddelovac, kraj retezce je konec
			S0 = decKey(E(key, epos, bpos == 0 ? key.Length : bpos - 2));
			if (S0.Length == 0)
				return -1;

			RET = 1;
			if (bpos > 0)
			{

				// jinak je to posledni hodnota, nebude tam oddelovac, kraj retezce je konec
				epos = bpos;

				bpos = fndEq(key, '.', bpos);
				S1 = decKey(E(key, epos, bpos == 0 ? key.Length : bpos - 2));
				if (S1.Length == 0)
					return -2;
				RET = 2;

				if (bpos > 0)
				{

					epos = bpos;

					bpos = fndEq(key, '.', bpos);
					S2 = decKey(E(key, epos, bpos == 0 ? key.Length : bpos - 2));
					if (S2.Length == 0)
						return -3;
					RET = 3;
					if (bpos > 0)
					{

						epos = bpos;

						bpos = fndEq(key, '.', bpos);
						S3 = decKey(E(key, epos, bpos == 0 ? key.Length : bpos - 2));
						if (S3.Length == 0)
							return -4;
						RET = 4;
					}
				}
			}

			return RET;
		}

		private static void PrsKey_TEST()
		{

			string s1, s2, s3, s4;

			PrsKey(".", out s1, out s2, out s3, out s4);

			PrsKey("xxx.", out s1, out s2, out s3, out s4);

			PrsKey("xxx.yyy", out s1, out s2, out s3, out s4);
			PrsKey("1..Cast klice.klic cast: 2 obsahuje == (rovna se)...3..cast klice.x", out s1, out s2, out s3, out s4);
		}

		// Parse LINE of ini file
		// RETURN value <0 error
		//  -1 section has no END
		//  0 empty line
		//  1 comment line
		//  2 section line
		//  3 keyval line
		private static int PrsLn(string line, out string SECTION, out string KEYVAL)
		{

			SECTION = null;
			KEYVAL = null;

			string s = null;

			// hledej prvni znak ktery neni mezera
			int n = 1;

			while (n <= line.Length)
			{
				char c = line[n - 1];
				// mezeru prelez
				if ("\t ".IndexOf(c) != -1)
				{
					n++;
				}
				else
				{
					s = new string(c, 1);
					break;
				}
			}

			// prazdny line
			if (s == null)
				return 0;

			// podle prvniho (zajimaveho) znaku zieskej typ
			switch (s[0])
			{
				case ';':
					{
						// komantar
						return 1;
					}
				case '[':
					{
						// akcni SECTION
						int bpos = F(line, "]", n + 1);
						// For "  [Test]" the ']' is at 8, so F returns 9 and the name is E(line,
						// 4, 7), Test; text after ']' is ignored.
						if (bpos == 0)
						{
							return -1;
						}

						SECTION = E(line, n + 1, bpos - 2);
						return 2;
					}
				default:
					{
						KEYVAL = E(line, n, line.Length);
						return 3;
					}
			}
		}

		private static void PrsLn_TEST()
		{
			string S1, S2;
			PrsLn("  Version=2", out S2, out S1);
		}

		/// <summary>
		/// Splits at the first lone '=': "Version=2" gives bpos 9, KEY Version and VAL 2. Doubled
		/// '=' in the key stay doubled for PrsKey to decode, while those in the value are kept as
		/// written.
		/// </summary>
		private static int PrsSLn(string keyVal, out string KEY, out string VAL)
		{
			KEY = null;
			VAL = null;

			// HLED rovnitko, popripade vynech zdvojene rovnitka
			int bpos = fndEq(keyVal, '=');

			// je to platny radek "key"="val"
			if (bpos == 0)
			{
				// neplatny radek, radek neobsahuje znak '='
				return -1;
			}

			KEY = E(keyVal, 1, bpos - 2);
			VAL = E(keyVal, bpos, keyVal.Length);

			return 1;
		}

		private static void PrsSLn_TEST()
		{
			string S1, S2;

			PrsSLn("Version=2", out S1, out S2);
		}

		/// <summary>
		/// Replace works left to right without overlap, so "..." becomes "..".
		/// </summary>
		private static string undupC(string s, char c)
		{
			return s.Replace(new string(c, 2), new string(c, 1));
		}
	}
}
