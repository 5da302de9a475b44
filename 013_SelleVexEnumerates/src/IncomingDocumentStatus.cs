/*
 * Byte-backed statuses of an incoming document, each with a Russian Description attribute.
 * IncomingDocumentStatusExtensions repeats these texts as literals.
 */
namespace SelleVex.Enumerates {
    using System.ComponentModel;

    /// <summary>
    /// СТЕМД - 3.2.1.1.7.
    /// </summary>
    public enum IncomingDocumentStatus : byte {
        /// <summary>
        /// No member is 0, so default(IncomingDocumentStatus) matches no name and has no
        /// description. Every value, up to 50, fits the byte range.
        /// </summary>
        [Description("Сбойный документ, доставлен и не подтвержден")]
        _01_Сб_Дост_НеПодтв = 1,
        [Description("Сбойный документ, доставлен и подтвержден")]
        _02_Сб_Дост_Подтв = 2,
        [Description("Доставлен и не подтверждён")]
        _10_DeliveredNotConfirmed = 10,
        [Description("Доставлен и подтверждён")]
        _20_DeliveredAndConfirmed = 20,
        [Description("Отказ в доставке")]
        _30_RefusedDelivery = 30,
        [Description("Отказ в регистрации")]
        _40_RefusedRegistration = 40,
        [Description("Зарегистрирован")]
        _50_Registered = 50
    }
}
