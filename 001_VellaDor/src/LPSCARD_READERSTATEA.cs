/*
 * One reader entry for SCardGetStatusChange: the caller sets szReader and dwCurrentState, and the
 * call fills dwEventState, cbAtr and the 36-byte rgbAtr.
 */
using System;
using System.Runtime.InteropServices;

namespace VellaDor;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
internal struct LPSCARD_READERSTATEA
{
	[MarshalAs(UnmanagedType.LPTStr)]
	public string szReader;
	public nint pvUserData;
	public int dwCurrentState;
	public int dwEventState;
	public int cbAtr;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
	public byte[] rgbAtr;
}
