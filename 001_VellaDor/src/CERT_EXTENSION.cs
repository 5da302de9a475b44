/*
 * One certificate extension: its OID as an ANSI string, a critical flag marshalled as a 4-byte
 * Win32 BOOL, and its encoded value bytes.
 */
using System.Runtime.InteropServices;

namespace VellaDor;

public struct CERT_EXTENSION
{
	[MarshalAs(UnmanagedType.LPStr)] public string pszObjId;
	public bool fCritical;
	public CRYPT_INTEGER_BLOB Value;
}
