/*
 * Two-state flag for attaching files; DontAttach is 0 and therefore the default.
 */
namespace SelleVex.Enumerates {
    public enum AttachFilesType {
        DontAttach,
        Attach
    }
}
