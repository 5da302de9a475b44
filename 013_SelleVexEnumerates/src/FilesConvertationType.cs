/*
 * Two-state conversion flag; DontConvert is 0 and therefore the default.
 */
namespace SelleVex.Enumerates {
    public enum FilesConvertationType {
        DontConvert,
        Convert
    }
}
