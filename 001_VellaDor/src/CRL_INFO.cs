/*
 * Body of a revocation list. ThisUpdate and NextUpdate hold FILETIME counts read as longs, ready
 * for DateTime.FromFileTimeUtc. rgCRLEntry points to cCRLEntry consecutive CRL_ENTRY items.
 */
using System.Runtime.InteropServices;

namespace VellaDor;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public struct CRL_INFO
{
	public int dwVersion;
	public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
	public CRYPT_INTEGER_BLOB Issuer;
	public long ThisUpdate;
	public long NextUpdate;
	public int cCRLEntry;
	public nint rgCRLEntry;
	public int cExtension;
	public nint rgExtension;
}
