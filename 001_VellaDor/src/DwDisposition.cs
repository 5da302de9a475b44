/*
 * Tells SCardDisconnect what to do with the card: leave it, reset it, power it down or eject it.
 */
namespace VellaDor;

internal enum DwDisposition
{
	SCARD_LEAVE_CARD = 0,
	SCARD_RESET_CARD = 1,
	SCARD_UNPOWER_CARD = 2,
	SCARD_EJECT_CARD = 3
}
