/*
 * Asks the Windows shell for the icon it associates with a file path and returns a managed copy,
 * or null when the shell supplies none; SHFILEINFO mirrors the native structure so the P/Invoke
 * call can fill it.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Imps.Client.Resource
{
	public class ImpsFileType {
		//声明SHFILEINFO结构
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public uint iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
			public char[] szDisplayName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
			public char[] szTypeName;
		}
		//声明API

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		public static extern int SHGetFileInfo(string pszPath,uint dwFileAttributes, ref SHFILEINFO info,int cbFileInfo,int uFlags);
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		private const int SHGFI_ICON = 0x000000100;     // get icon
		private const int SHGFI_TYPENAME = 0x000000400;     // get type name
		private const int SHGFI_LARGEICON = 0x000000000;     // get large icon
		private const int SHGFI_SMALLICON = 0x000000001;     // get small icon
		public static Icon GetIcon(string sFileName)
		{
			SHFILEINFO shFileInfo = new SHFILEINFO();
			// The shell call needs the structure's marshalled size, which includes both fixed 260-
			// and 80-char buffers.
			int iTotal = System.Runtime.InteropServices.Marshal.SizeOf(shFileInfo);
			int flag = SHGFI_ICON;
			int ret = SHGetFileInfo(sFileName, 0, ref shFileInfo, iTotal, flag);
			if (ret == 0 || shFileInfo.hIcon == IntPtr.Zero)
			{
				return null;
			}
			//复制后释放外壳创建的图标句柄
			Icon icon = (Icon)Icon.FromHandle(shFileInfo.hIcon).Clone();
			// Icon.FromHandle does not own the handle, so the clone is made first and the shell's
			// handle destroyed afterwards; the returned Icon stays valid.
			DestroyIcon(shFileInfo.hIcon);
			return icon;
		}
	}
}
