/*
 * Lists numbered stages of a message, and each member carries a short Russian Description
 * attribute. The prefix of each text (ИПО, МАРШ, АРМ, АДР) groups the stages.
 * MessageStatusExtensions holds the same texts for lookup without reflection.
 */
namespace SelleVex.Enumerates {
    using System.ComponentModel;

    /// <summary>
    /// No member is 0, so default(MessageStatus) has no name and no description.
    /// </summary>
    public enum MessageStatus {
        [Description("Доп. уведомление")]
        _1_Unknown = 1,
        [Description("ИПО: созд.")]
        _100_Created = 100,
        [Description("ИПО: отпр.")]
        _110_SentToDispatcher = 110,
        [Description("МАРШ: дост. с ошиб.")]
        _200_DeliveredToDispatcherError = 200,
        [Description("МАРШ: дост.")]
        _205_DeliveredToDispatcher = 205,
        /// <summary>
        /// _210 and _220 share "МАРШ: отпр. с ошиб.", and _211 and _221 share "МАРШ: адр. откл.".
        /// Because of this, a description cannot be mapped back to a single member.
        /// </summary>
        [Description("МАРШ: отпр. с ошиб.")]
        _210_Obsolete_SentToAddresseeError = 210,
        [Description("МАРШ: адр. откл.")]
        _211_Obsolete_SentToAddresseeErrorDisconnected = 211,
        [Description("МАРШ: отпр.")]
        _215_SentToAddressee = 215,
        [Description("МАРШ: отпр. с ошиб.")]
        _220_SentToAddresseeError = 220,
        [Description("МАРШ: адр. откл.")]
        _221_SentToAddresseeErrorDisconnected = 221,
        [Description("АРМ: дост.")]
        _300_DeliveredToArm = 300,
        [Description("АДР: дост. с ошиб.")]
        _400_DeliveredToAddresseeError = 400,
        [Description("АДР: дост.")]
        _405_DeliveredToAddressee = 405,
        [Description("АДР: отказ. в рег. с ошиб.")]
        _410_RefusedError = 410,
        [Description("АДР: отказ. в рег.")]
        _415_Refused = 415, 
        [Description("АДР: рег.")]
        _420_Registered = 420
    }
}
