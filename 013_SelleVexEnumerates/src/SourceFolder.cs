/*
 * Byte-backed folder selector numbered 0 to 2; Исходящие, which is 0, is the default.
 */
namespace SelleVex.Enumerates {
    public enum SourceFolder : byte {
        Исходящие = 0,
        Входящие = 1,
        ВходящиеСбКвит = 2
    }
}
