/*
 * A two-way choice numbered by declaration order: Private = 0, Network = 1.
 */
namespace VellaDor;

public enum StdCertKind
{
	Private,
	Network,
}
