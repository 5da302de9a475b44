/*
 * Three states numbered 0 to 2; Поступил_впервые, which is 0, is the default value.
 */
namespace SelleVex.Enumerates {
    public enum RepeatTypeKind {
        Поступил_впервые = 0,
        Поступил_повторно = 1,
        Повторно_обработан = 2
    }
}
