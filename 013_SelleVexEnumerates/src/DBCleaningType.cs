/*
 * Byte-backed choice of what cleaning removes; AllData is 0, the default.
 */
namespace SelleVex.Enumerates {
    public enum DBCleaningType : byte {
        AllData = 0,
        OnlyFiles = 1
    }
}
