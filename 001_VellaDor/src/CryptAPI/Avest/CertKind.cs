/*
 * Certificate selection codes 0, 1 and 2, all given explicitly.
 */
namespace VellaDor.CryptAPI.Avest;

public enum CertKind
{
	_0_Выбор_всех = 0x00,
	_1_Выбор_личных = 0x01,
	_2_Выбор_доверенных_УЦ = 0x02,
}
