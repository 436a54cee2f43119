using System;
using System.IO;
using System.Text;

namespace Imps.Base.Sipc
{
	/// <summary>
	/// Reads lines from an input.
	/// </summary>
	public class LineReader
	{
		#region Fields
		private static char[] _newLine = new char[] { '\r', '\n' };
		private MemoryStream _stream;
		#endregion

        public LineReader() { }

        public void Bind(MemoryStream stream) { _stream = stream; }      

		/// <summary>
		/// Reads a line of characters.
		/// </summary>
		/// <returns>
		/// Returns the next line of characters from the stream;
		/// or <c>null</c> if the end of the input is reached.
		/// </returns>
		public string ReadLine()
		{
			// Reading starts at the current position and leaves the stream just past the returned
			// line, so successive calls walk the buffer.
			long begPos = _stream.Position;
			byte p;
			while (_stream.Position < _stream.Length)
			{
				p = (byte)_stream.ReadByte();
				// Only CR directly followed by LF ends a line. A lone LF or CR stays inside the
				// line, and without CRLF the rest of the buffer is returned.
				if (p == 13 && _stream.Position < _stream.Length)
				{
					p = (byte)_stream.ReadByte();
					if (p == 10)
					{
						break;
					}
				}
			}
			long endPos = _stream.Position;
			if (endPos <= begPos)
			{
				// Null only when nothing is left to read.
				return null;
			}
			UTF8Encoding encoding = new UTF8Encoding();
			string lineStr = encoding.GetString(
				_stream.GetBuffer(), (int)begPos, (int)(endPos - begPos));
			if (lineStr == null)
			{
				return null;
			}
			// Trailing CR and LF characters are removed from the returned text.
			return lineStr.TrimEnd(_newLine);
		}
	}
}
