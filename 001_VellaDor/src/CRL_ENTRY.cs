/*
 * One revoked serial number, with its revocation time and cExtension extensions at rgExtension.
 */
using System.Runtime.InteropServices;

namespace VellaDor;

public struct CRL_ENTRY
{
	public CRYPT_INTEGER_BLOB SerialNumber;
	public System.Runtime.InteropServices.ComTypes.FILETIME RevocationDate;
	public int cExtension;
	public nint rgExtension;
}
