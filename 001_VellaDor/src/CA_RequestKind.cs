/*
 * Request codes grouped by tens, from 0 to 80; every value is explicit, so the members can be
 * reordered without changing any code.
 */
namespace VellaDor;

/// <summary>
/// Перечисляет команды для обращения к 
/// </summary>
public enum CA_RequestKind
{
	_00_IsAvConnected = 00,
	_01_Reconnect = 01,
	_10_CalcBeltOfString = 10,
	_20_CalcBeltOfFile = 20,
	_30_VerifyFileEdsAsBase64 = 30,
	_40_VerifyFileEdsAsFile = 40,
	_50_CreateSign = 50,
	_60_ShowSigInfo = 60,
	_70_SelectCert = 70,
	_80_GetCerts = 80,
}
