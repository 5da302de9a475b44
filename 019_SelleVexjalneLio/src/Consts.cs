/*
 * Holds a single relative API path string for a sender package endpoint.
 */
namespace SelleVex.jalneLio
{
    sealed class Consts
    {
        public const string CONST_GetPackagesUrl = "api/sender/1.0.0/org/SMDO~1.0.0/package";
    }
}
