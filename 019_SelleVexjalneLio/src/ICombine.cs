/*
 * Declares two contracts: a read-only organization view with an actuality check, and request
 * parameters that carry a settable token.
 */
namespace SelleVex.jalneLio
{
    public interface IOrganization
    {
        bool IsActual();
        string FullName { get; }
        string ShortName { get; }
        string NsesId { get; }
        string SystemVersion { get; }
        string FullAdress { get; }
        bool? IsReal { get; }
    }

    public interface IRequestParameters
    {
        string Token { get; set; }
    }
}
