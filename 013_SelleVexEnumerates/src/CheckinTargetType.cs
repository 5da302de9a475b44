/*
 * A_NULL is -1, and the unnumbered User follows 1, so it equals 2.
 */
namespace SelleVex.Enumerates {
    public enum CheckinTargetType {
        A_NULL = -1,
        ISN_документа = 0,
        ID_записи_в_БД_ИПО = 1,
        User
    }
}
