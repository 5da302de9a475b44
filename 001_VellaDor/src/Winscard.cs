/*
 * Declares the WinSCard entry points used to reach smart card readers, plus the option enums they
 * take. The list, connect, icon and status-change calls need a context from SCardEstablishContext,
 * which SCardReleaseContext frees. SCardTransmit and SCardStatus need a card handle from
 * SCardConnect, which SCardDisconnect frees, and DwDisposition chooses what then happens to the
 * card. Every call reports failure through its return code, not through exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace VellaDor;

internal static class Winscard_dll
{
	[DllImport("Winscard.dll", EntryPoint = "SCardEstablishContext")]
	public static extern SCardResult SCardEstablishContext(DwScope dwScope, nint pvReserved1, nint pvReserved2, out nint phContext);

	[DllImport("Winscard.dll", EntryPoint = "SCardReleaseContext")]
	public static extern SCardResult SCardReleaseContext(nint hContext);

	/// <summary>
	/// With no CharSet, the default ANSI setting binds this to SCardListReadersA. Passing null for
	/// mszReaders returns the needed length in pcchReaders; a second call with a buffer of that
	/// size fills it with null-separated reader names followed by an extra null.
	/// </summary>
	[DllImport("Winscard.dll", EntryPoint = "SCardListReaders")]
	public static extern SCardResult SCardListReaders(nint hContext, byte[] mszGroups, byte[] mszReaders, ref uint pcchReaders);

	/// <summary>
	/// CharSet.Unicode binds SCardConnectW and passes szReader as UTF-16. On success phCard and
	/// pdwActiveProtocol receive the card handle and the negotiated protocol.
	/// </summary>
	[DllImport("Winscard.dll", EntryPoint = "SCardConnect", CharSet = CharSet.Unicode)]
	public static extern SCardResult SCardConnect(nint hContext, string szReader, DwShareMode dwShareMode, DwPreferredProtocols dwPreferredProtocols, ref nint phCard, ref uint pdwActiveProtocol);

	[DllImport("Winscard.dll", EntryPoint = "SCardDisconnect")]
	public static extern SCardResult SCardDisconnect(nint hCard, DwDisposition dwDisposition);

	[DllImport("Winscard.dll", EntryPoint = "SCardTransmit")]
	public static extern SCardResult SCardTransmit(nint hCard, nint pioSendPci, byte[] pbSendBuffer, int cbSendLength, nint pioRecvPci, byte[] pbRecvBuffer, ref int pcbRecvLength);

	[DllImport("Winscard.dll", EntryPoint = "SCardStatus")]
	public static extern SCardResult SCardStatus(nint card, byte[] readerName, ref uint readerLen, out uint state, out uint protocol, byte[] atr, ref uint atrLen);

	[DllImport("Winscard.dll", EntryPoint = "SCardGetReaderIconA")]
	private static extern SCardResult SCardGetReaderIconANative([In] nint hContext, [In] string szReaderName, [In, Out] byte[] pbIcon, [In, Out] ref uint pcbIcon);

	public static SCardResult SCardGetReaderIconA([In] nint hContext, [In] string szReaderName, [In, Out] ref byte[] pbIcon, [In, Out] ref uint pcbIcon)
	{
		return SCardGetReaderIconANative(hContext, szReaderName, pbIcon, ref pcbIcon);
	}

	/// <summary>
	/// CharSet.Unicode binds the W entry point, which matches the wide szReader strings that
	/// CharSet.Auto gives LPSCARD_READERSTATEA on Windows.
	/// </summary>
	[DllImport("Winscard.dll", EntryPoint = "SCardGetStatusChange", CharSet = CharSet.Unicode)]
	public static extern int SCardGetStatusChange(nint hContext, int dwTimeout, [In, Out] LPSCARD_READERSTATEA[] rgReaderStates, int cReaders);
}

// Параметры для SCardEstablishContext
internal enum DwScope
{
	SCARD_SCOPE_USER = 0x0000,
	SCARD_SCOPE_SYSTEM = 0x0002
}

// Параметры для SCardConnect
internal enum DwShareMode
{
	SCARD_SHARE_EXCLUSIVE = 0x0001,
	SCARD_SHARE_SHARED = 0x0002,
	SCARD_SHARE_DIRECT = 0x0003
}

// Параметры для SCardConnect
internal enum DwPreferredProtocols
{
	SCARD_PROTOCOL_T0 = 0x0001,
	SCARD_PROTOCOL_T1 = 0x0002,
	SCARD_PROTOCOL_RAW = 0x0004
}
