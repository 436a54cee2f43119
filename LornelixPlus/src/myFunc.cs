using System;

namespace LornelixPlus
{
	/// <summary>
	/// 自定义功能
	/// </summary>
	public class myFunc
	{
		/// <summary>
		/// 分析集合字符
		/// </summary>
		/// <param name="RecipientCollection">集合字符串</param>
		public string[] Recipients(string RecipientCollection)
		{
			string r=RecipientCollection;
			string[] rs;
			// A list ending in ';' leaves an empty last entry, which the loop skips and returns as
			// is.
			rs=r.Split(';');
			for (int i=0;i<rs.Length-1;i++)
			{	
				string s=rs[i];
				string[] ss;
				ss=s.Split('[');
				// Keeps the text after the first '[' minus its last character, so "Name[123]"
				// gives "123"; an entry without '[' throws.
				rs[i]=ss[1].Substring(0,ss[1].Length-1);			
			}
			return rs;
		}

		/// <summary>
		/// 类型转换：字符串-》布尔
		/// </summary>
		/// <param name="Value">字符串值</param>
		/// <returns>布尔</returns>
		public static bool ConvertStoB(string Value)
		{
			// Only exactly "1" is true; null, "true" or "0" give false.
			if (Value=="1"){
				return true;
			}else{
				return false;
			}

		}

		/// <summary>
		/// 类型转换：布尔-》字符串
		/// </summary>
		/// <param name="Value">布尔值</param>
		/// <returns>字符串值</returns>
		public static string ConvertBtoS(bool Value)
		{
			if (Value){
				return "1";
			}else{
				return "0";
			}

		}
	}
}
