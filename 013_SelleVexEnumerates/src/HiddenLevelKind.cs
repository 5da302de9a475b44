/*
 * Three levels numbered 0 to 2; Видимый, which is 0, is the default.
 */
namespace SelleVex.Enumerates {
    public enum HiddenLevelKind {
        Видимый = 0,
        Скрытый = 1,
        Удалён = 2
    }
}
