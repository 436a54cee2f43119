using System;
using System.Net;
using System.IO;

namespace LornelixPlus
{
	/// <summary>
	/// 获取IP地址
	/// </summary>
	public class MonitorIP
	{
		/// <summary>
		/// 通过HTTP访问方式得知外网IP
		/// </summary>
		/// <returns>返回IP字符串</returns>
		public static string GetIPAddr()
		{
			WebRequest connection = WebRequest.Create("http://www.ip138.com/ip2city.asp");
			WebResponse r=connection.GetResponse();
			Stream s=r.GetResponseStream();
			byte[] data=new byte[1024];
			int i;
			try
			{
				i=s.Read(data,0,1024);
			}
			finally
			{
				s.Close();
				r.Close();
			}
			// Decoded with the system default code page, so the page must use that encoding.
			string re=System.Text.Encoding.Default.GetString(data,0,i);
			int j=re.IndexOf("[");
			// Takes the text between the first '[' and the first ']'; if either is missing or out
			// of order, Substring throws.
			int k=re.IndexOf("]");
			string ip=re.Substring(j+1,k-j-1);
			return ip;
		}
	}
}
