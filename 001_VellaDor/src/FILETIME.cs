/*
 * Two 32-bit halves of a count of 100-nanosecond steps since 1601 UTC. Combine them as ((long)high
 * << 32) | (uint)low; the uint cast stops sign extension when the low half's top bit is set.
 */
namespace VellaDor;

public struct FILETIME
{
	public int dwLowDateTime;
	public int dwHighDateTime;
}
