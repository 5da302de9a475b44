/*
 * Byte-backed direction flag; Inc is 0 and therefore the default.
 */
namespace SelleVex.Enumerates {
    public enum PacketKind : byte {
        /// <summary>Входящие</summary>
        Inc = 0,
        /// <summary>Исходящие</summary>
        Out = 1
    }
}
