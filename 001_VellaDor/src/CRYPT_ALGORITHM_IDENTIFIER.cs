/*
 * An algorithm OID as an ANSI string plus its encoded parameter bytes, whose length may be zero.
 */
using System.Runtime.InteropServices;

namespace VellaDor;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public struct CRYPT_ALGORITHM_IDENTIFIER
{
	[MarshalAs(UnmanagedType.LPStr)] public string pszObjId;
	public CRYPT_INTEGER_BLOB Parameters;
}
