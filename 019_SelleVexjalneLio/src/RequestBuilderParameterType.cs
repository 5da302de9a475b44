/*
 * Names the kinds of parameters a request builder can receive, from token, filter and paging
 * values to packet and file identifiers.
 */
namespace SelleVex.jalneLio
{
    public enum RequestBuilderParameterType
    {
        Token,
        FilterName,
        FilterValue,
        Page,
        Size,
        OnlyNew,
        DateExec,
        RegistrationTokenContent,
        PacketId,
        FileId,
        Eds
    }
}
