/*
 * Two-state send flag; DontSend is 0 and therefore the default.
 */
namespace SelleVex.Enumerates {
    public enum SendAliasType {
        DontSend,
        Send
    }
}
