/*
 * Looks up the Russian description of a MessageStatus in a dictionary that the static constructor
 * fills once. It has sixteen entries, one for every member of MessageStatus. The strings repeat
 * the Description attributes and are not read from them.
 */
namespace SelleVex.Enumerates {
    using System;
    using System.Collections.Generic;

    public static class MessageStatusExtensions {
        static readonly Dictionary<MessageStatus, string> _descriptions;

        static MessageStatusExtensions() {
            // Sixteen is the exact entry count. A new MessageStatus member needs a matching Add
            // here, and a key added twice makes Add throw during type initialization.
            _descriptions = new Dictionary<MessageStatus, string>(16);
            _descriptions.Add(MessageStatus._1_Unknown, "Доп. уведомление");
            _descriptions.Add(MessageStatus._100_Created, "ИПО: созд.");
            _descriptions.Add(MessageStatus._110_SentToDispatcher, "ИПО: отпр.");
            _descriptions.Add(MessageStatus._200_DeliveredToDispatcherError, "МАРШ: дост. с ошиб.");
            _descriptions.Add(MessageStatus._205_DeliveredToDispatcher, "МАРШ: дост.");
            // The members marked Obsolete keep their own entries, so (MessageStatus)210 and 211
            // still resolve.
            _descriptions.Add(MessageStatus._210_Obsolete_SentToAddresseeError, "МАРШ: отпр. с ошиб.");
            _descriptions.Add(MessageStatus._211_Obsolete_SentToAddresseeErrorDisconnected, "МАРШ: адр. откл.");
            _descriptions.Add(MessageStatus._215_SentToAddressee, "МАРШ: отпр.");
            _descriptions.Add(MessageStatus._220_SentToAddresseeError, "МАРШ: отпр. с ошиб.");
            _descriptions.Add(MessageStatus._221_SentToAddresseeErrorDisconnected, "МАРШ: адр. откл.");
            _descriptions.Add(MessageStatus._300_DeliveredToArm, "АРМ: дост.");
            _descriptions.Add(MessageStatus._400_DeliveredToAddresseeError, "АДР: дост. с ошиб.");
            _descriptions.Add(MessageStatus._405_DeliveredToAddressee, "АДР: дост.");
            _descriptions.Add(MessageStatus._410_RefusedError, "АДР: отказ. в рег. с ошиб.");
            _descriptions.Add(MessageStatus._415_Refused, "АДР: отказ. в рег.");
            _descriptions.Add(MessageStatus._420_Registered, "АДР: рег.");
        }

        /// <summary>
        /// (MessageStatus)405 gives "АДР: дост.", while 0 or any other number missing from the
        /// table throws KeyNotFoundException.
        /// </summary>
        public static String GetDescriptionV2(this MessageStatus source) {
            return _descriptions[source];
        }
    }
}
