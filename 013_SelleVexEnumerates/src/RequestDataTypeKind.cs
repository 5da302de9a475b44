/*
 * Two kinds, Запрос as 0 and Ответ as 1, so Запрос is the default.
 */
namespace SelleVex.Enumerates {
    public enum RequestDataTypeKind {
        Запрос = 0,
        Ответ = 1
    }
}
