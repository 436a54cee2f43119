/*
 * Converts integers and numeric strings into values of an enum type T, falling back to a
 * caller-supplied default when the conversion throws.
 */
using System;

namespace Imps.Utils
{
	public static class EnumHelper
	{
		public static T Int32ToEnum<T>(int iVal, T defVal)
		{
			try
			{
				// Enum.ToObject does not check that the number names a member, so an unnamed value
				// still comes back cast; the catch is reached only when the conversion itself
				// throws.
				return (T)Enum.ToObject(typeof(T), iVal);
			}
			catch
			{
				return defVal;
			}
		}

        public static T IntStrToEnum<T>(string strVal)
		{
			return IntStrToEnum(strVal, default(T));
		}

		public static T IntStrToEnum<T>(string strVal, T defVal)
		{
			if (string.IsNullOrEmpty(strVal))
			{
				return defVal;
			}
			try
			{
				return (T)Enum.ToObject(typeof(T), Convert.ToInt32(strVal));
			}
			catch
			{
				return defVal;
			}
		}
	}
}
