/*
 * Message categories with Russian Description attributes; Unknown is -1, so default(MessageType)
 * is Acknowledgement, not Unknown.
 */
namespace SelleVex.Enumerates {
    using System.ComponentModel;

    public enum MessageType {
        [Description("Неизвестен")]
        Unknown = -1,
        [Description("Квитанция")]
        Acknowledgement = 0,
        [Description("Документ")]
        Document = 1,
        [Description("Доп. материалы")]
        AddDocuments = 2,
        [Description("Документ-ответ")]
        DocumentAnswer = 3
    }
}
