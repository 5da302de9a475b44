/*
 * Three result states numbered by declaration order: ok = 0, failed = 1, childFailed = 2.
 */
namespace VellaDor;

public enum VerifyIconKind
{
	ok,
	failed,
	childFailed,
}
