/*
 * Unknown is -1, so default(RequestStatus) is Положительный_ответ, not Unknown.
 */
namespace SelleVex.Enumerates {
    public enum RequestStatus {
        Unknown = -1,
        Положительный_ответ = 0,
        Отрицательный_ответ = 1
    }
}
