/*
 * AvFlags holds single-bit flags that combine with OR, so AVCMF_ALLOC | AVCMF_DETACHED gives
 * 0x03000000. AvCmParamCodes holds plain codes such as 38 and 270 that are not bit masks.
 */
namespace VellaDor;

public enum AvFlags
{
	AVCMF_OPEN_FOR_VERIFYSIGN = 0x00002000,
	AVCMF_ATTR_BY_NUM = 0x00400000,
	AVCMF_ATTR_BY_OID = 0x00800000,
	AVCMF_ALLOC = 0x01000000,
	AVCMF_DETACHED = 0x02000000,
}

public enum AvCmParamCodes
{
	NOL = 0,

	//General
	AVCM_TYPE = 38,

	AVCMF_START = 128,

	AVCM_TYPE_MY = 270,
	AVCM_TYPE_ROOT = 271,
}
