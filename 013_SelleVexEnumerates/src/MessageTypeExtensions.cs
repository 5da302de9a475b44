/*
 * Resolves each of the five MessageType members to its Russian label through a dictionary that the
 * static constructor fills once; the labels mirror the Description attributes.
 */
namespace SelleVex.Enumerates {
    using System;
    using System.Collections.Generic;

    public static class MessageTypeExtensions {
        static readonly Dictionary<MessageType, string> _descriptions;

        static MessageTypeExtensions() {
            _descriptions = new Dictionary<MessageType, string>(5);
            _descriptions.Add(MessageType.Unknown, "Неизвестен");
            _descriptions.Add(MessageType.Acknowledgement, "Квитанция");
            _descriptions.Add(MessageType.Document, "Документ");
            _descriptions.Add(MessageType.AddDocuments, "Доп. материалы");
            _descriptions.Add(MessageType.DocumentAnswer, "Документ-ответ");
        }

        /// <summary>
        /// Any value other than -1 through 3 is absent from the dictionary and throws
        /// KeyNotFoundException.
        /// </summary>
        public static String GetDescriptionV2(this MessageType source) {
            return _descriptions[source];
        }
    }
}
