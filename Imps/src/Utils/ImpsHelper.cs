/*
 * Validates and converts phone numbers, numeric ids, full-width characters and ages. XML assigned
 * to MobileNoDist is parsed into carrier number ranges that the mobile number checks consult;
 * parsing strips an international prefix and expects 11 digits not starting with 0. Age helpers
 * convert between an age and a birthday relative to today.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Imps.Utils
{
    public static class ImpsHelper
    {
        private static List<MobileNoLimited> mobileNoLimited = new List<MobileNoLimited>();

		private static string _mobileNoDist = string.Empty;

		public static string MobileNoDist
		{
			set
			{
				try
				{
					// An empty value, or the string already loaded, is ignored; otherwise the
					// range list is emptied before parsing.
					if (string.IsNullOrEmpty(value) || value == _mobileNoDist)
					{
						return;
					}
					if (mobileNoLimited == null)
					{
						mobileNoLimited = new List<MobileNoLimited>();
					}
					else
					{
						mobileNoLimited.Clear();
					}
					_mobileNoDist = value;

					// Each child of the root carries a carrier in attribute v, and each of its
					// children a range in attributes s and e; a range is kept only if both parse
					// as Int64 and e is not below s. Any exception, such as a missing attribute or
					// malformed XML, clears both the text and the ranges.
					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					doc.XmlResolver = null;
					doc.LoadXml(_mobileNoDist);
					System.Xml.XmlNode nodeRoot = doc.DocumentElement;
					IEnumerator node1 = nodeRoot.ChildNodes.GetEnumerator();
					while (node1.MoveNext())
					{
						System.Xml.XmlNode node2 =
							(System.Xml.XmlNode)(node1.Current);
						string carrier = node2.Attributes["v"].Value;
						foreach (System.Xml.XmlNode node3 in node2.ChildNodes)
						{
							MobileNoLimited limited = new MobileNoLimited();
							limited.Carrier = carrier;
							long lngTmp = 0;
							if (Int64.TryParse(node3.Attributes["s"].Value, out lngTmp))
							{
								limited.StartNo = lngTmp;
								if (Int64.TryParse(node3.Attributes["e"].Value, out lngTmp))
								{
									limited.EndNo = lngTmp;
									if (limited.EndNo >= limited.StartNo)
									{
										mobileNoLimited.Add(limited);
									}
								}
							}
						}
					}
				}
				catch
				{
					_mobileNoDist = string.Empty;
					mobileNoLimited.Clear();
				}
			}
		}

		public static char WideCharToChar(char c)
		{
			// Full-width forms U+FF01 to U+FF5D map to ASCII 33 to 125 by subtracting 65248, so
			// 65281 becomes 33, the exclamation mark.
			if (c >= 65281 && c < 65374)
			{
				c = (char)(c - 65248);
			}
			return c;
		}

		public static char Char2WideChar(char c)
		{
			if (c >= 33 && c < 126)
			{
				c = (char)(c + 65248);
			}
			return c;
		}

		public static bool IsSid(long id)
		{
			return id >= 1000 && id < 10000000000;
		}

		#region SELMELIN mobile no
		private static bool IsValidMoileNo(long mobileNo)
		{
			try
			{
				// Only 11-digit values are considered; with no ranges loaded retVal stays true and
				// any such number passes, otherwise it must fall inside one range.
				if (mobileNo >= 10000000000 && mobileNo <= 99999999999)
				{
					bool retVal = true;
					foreach (MobileNoLimited limited in mobileNoLimited)
					{
						retVal = false;
						if (mobileNo >= limited.StartNo && mobileNo <= limited.EndNo)
						{
							return true;
						}
					}
					return retVal;
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
		}

		private static bool IsValidMoileNo(string mobileNo)
		{
			long l;
			return TryParseMobileNo(mobileNo, out l) && IsValidMoileNo(l);
		}

		public static bool IsSelmelinMobileNo(long mobileNo)
		{
			return IsValidMoileNo(mobileNo);
		}

		public static bool IsSelmelinMobileNo(string mobileNo)
		{
			return IsValidMoileNo(mobileNo);
		}
		#endregion

		#region TryParse Helpers
		public static bool TryParseMobileNo(string s, out long mobileNo)
		{
			mobileNo = 0;
			// Prefix stripping is tried only for strings longer than 13 characters, so "+86
			// 12345678901" becomes "12345678901" while other long strings fail; a null string
			// throws.
			if (s.Length > 13)
			{
				if (s.StartsWith("+86"))
				{
					s = s.Substring(3).Trim();
				}
				else if (s.StartsWith("0086"))
				{
					s = s.Substring(4).Trim();
				}
				else
				{
					return false;
				}
			}
			return (s.Length == 11 && !s.StartsWith("0") && Int64.TryParse(s, out mobileNo));
		}

		public static bool TryParseSid(string s, out int sid)
		{
			sid = 0;
			return (s.Length > 4 && s.Length < 11 && int.TryParse(s, out sid));
		}

		public static bool TryParseSidOrSelmelinMobileNo(string s, out long nbr)
		{
			nbr = 0;
			if (string.IsNullOrEmpty(s) || s[0] == '0')
			{
				return false;
			}
			// An 11-character string must be a valid mobile number, a shorter one is parsed as a
			// plain number, and anything longer reaches the last return with nbr still 0, giving
			// false.
			if (s.Length == 11 && IsSelmelinMobileNo(s))
			{
				return TryParseMobileNo(s, out nbr);
			}
			else if (s.Length < 11)
			{
				return Int64.TryParse(s, out nbr);
			}
			return nbr > 0;
		}
		#endregion

		#region Age - Birthday
		public static DateTime AgeToBirthday(int age)
		{
			return new DateTime(DateTime.Now.Year - age, 1, 1);
		}

		public static DateTime AgeToBirthday(int age, int month, int day)
		{
			DateTime now = System.DateTime.Now;
			int year = now.Year - age;
			// 29 February becomes the 28th in a non-leap target year; if that month and day are
			// still ahead this year, the person has not yet reached age, so the year goes back
			// one.
			if (day == 29 && month == 2 && !DateTime.IsLeapYear(year))
			{
				day--;
			}
			DateTime retVal = new DateTime(year, month, day);
			DateTime today = DateTime.Today;
			int curMonth = today.Month;
			int curDay = today.Day;
			if (month > curMonth || (month == curMonth && day > curDay))
			{
				retVal = retVal.AddYears(-1);
			}
			return retVal;
		}

		public static int BirthdayToAge(DateTime birthday)
		{
			return BirthdayToAge(birthday, DateTime.Today);
		}

		public static int BirthdayToAge(DateTime birthday, DateTime today)
		{
			int month = birthday.Month;
			int day = birthday.Day;
			int curMonth = today.Month;
			int curDay = today.Day;
			int retVal = today.Year - birthday.Year;
			// A birth year not before today's year gives 0; otherwise one is subtracted when this
			// year's birthday is still ahead, e.g. born in May, today in March, a difference of 30
			// gives 29.
			if (retVal <= 0)
			{
				return 0;
			}
			if (month > curMonth || (month == curMonth && day > curDay))
			{
				retVal--;
			}
			return retVal;
		}

		public static bool IsBirthdayValid(DateTime birthday, int minAge, int maxAge)
		{
			return IsBirthdayValid(birthday, minAge, maxAge, DateTime.Today);
		}

		public static bool IsBirthdayValid(DateTime birthday, int minAge, int maxAge, DateTime today)
		{
			// A birth year of 1900 is accepted without any age check.
			if (birthday.Year == 1900)
			{
				return true;
			}
			int age = BirthdayToAge(birthday, today);
			return (age >= minAge && age <= maxAge);
		}
		#endregion


		public static bool TryParseMobileNoExtend(string s, out long mobileNo)
		{
			mobileNo = 0;
			if (string.IsNullOrEmpty(s))
			{
				return false;
			}
			if (s.Contains(";"))
			{
				// Only text before the first ';' is used, and after trimming the last 11
				// characters are kept, so "+86 12345678901" becomes "12345678901".
				s = s.Split(';')[0];
			}
			s = s.Trim();
			if (s.Length < 11)
			{
				return false;
			}
			if (s.Length > 11)
			{
				s = s.Substring(s.Length - 11, 11);
			}
			return TryParseMobileNo(s, out mobileNo);
		}
	}
}
