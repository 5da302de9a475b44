/*
 * Revocation list data: the encoded bytes and their length, a CRL_INFO pointer for
 * Marshal.PtrToStructure, and the store handle.
 */
namespace VellaDor;

public struct CRL_CONTEXT
{
	public int dwCertEncodingType;
	public nint pbCrlEncoded;
	public uint cbCrlEncoded;
	public nint pCrlInfo;
	public nint hCertStore;
}
