/*
 * Turns raw SIPC bytes into a readable log: bytes go to a SipcParser, and each request or response
 * it reports is appended as text without its message body, separated by CRLF. ToString returns the
 * accumulated text, and Clear resets both the parser and the text.
 */
using System.Text;
using Imps.Base.Sipc;

namespace Imps.Utils
{
	public class SipcLogHelper
	{
		private SipcParser _parser;
		private StringBuilder _sb;

        public SipcLogHelper()
		{
            _parser = new SipcParser();
			_sb = new StringBuilder();
            _parser.RequestReceived += new SipcRequestReceivedEventHandler(_parser_RequestReceived);
            _parser.ResponseReceived += new SipcResponseReceivedEventHandler(_parser_ResponseReceived);
		}

        void _parser_ResponseReceived(object sender, SipcResponseReceivedEventArgs e)
		{
            AppendSipcMessage(e.Response);
		}

        void _parser_RequestReceived(object sender, SipcRequestReceivedEventArgs e)
		{
            AppendSipcMessage(e.Request);
		}

		public void Parse(byte[] buffer, int index, int len)
		{
			this._parser.Parse(buffer, index, len);
		}

        private void AppendSipcMessage(SipcMessage msg)
		{
			// The separator goes before every message but the first, so the log never ends with a
			// line break.
			if (this._sb.Length > 0)
			{
				this._sb.Append("\r\n");
			}
            this._sb.Append(msg.ToString(ToStringMode.NoMessageBody));
		}

		public override string ToString()
		{
			return this._sb.ToString();
		}

		public void Clear()
		{
			this._parser.Clear();
			this._sb.Length = 0;
		}
	}
}
