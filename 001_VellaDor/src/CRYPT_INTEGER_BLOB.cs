/*
 * Length and pointer of an unmanaged byte run; copy cbData bytes from pbData with Marshal.Copy
 * while the structure that owns them still exists.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VellaDor;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public struct CRYPT_INTEGER_BLOB
{
	public int cbData;
	public IntPtr pbData;
}
