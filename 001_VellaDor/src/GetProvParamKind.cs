/*
 * dwParam codes for CryptGetProvParam algorithm enumeration, and for CryptGetHashParam queries of
 * the algorithm, the hash value and the hash size.
 */
namespace VellaDor;

public enum GetProvParamKind : uint
{
	PP_ENUMALGS = 1,
	PP_ENUMALGS_EX = 22
}

public enum DwGetHashParamKind : uint
{
	HP_ALGID = 0x00000001,
	HP_HASHVAL = 0x00000002,
	HP_HASHSIZE = 0x00000004,
}
