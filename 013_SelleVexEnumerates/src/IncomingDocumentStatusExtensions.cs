/*
 * Gives each IncomingDocumentStatus its Russian description from a seven-entry dictionary that the
 * static constructor builds once. The texts copy the enum's Description attributes, so a change to
 * one has to be repeated in the other.
 */
namespace SelleVex.Enumerates {
    using System;
    using System.Collections.Generic;

    public static class IncomingDocumentStatusExtensions {
        static readonly Dictionary<IncomingDocumentStatus, string> _descriptions;

        static IncomingDocumentStatusExtensions() {
            // A capacity of 7 matches the seven Add calls; Add throws on a repeated key, which
            // would fail type initialization.
            _descriptions = new Dictionary<IncomingDocumentStatus, string>(7);
            _descriptions.Add(IncomingDocumentStatus._01_Сб_Дост_НеПодтв, "Сбойный документ, доставлен и не подтвержден");
            _descriptions.Add(IncomingDocumentStatus._02_Сб_Дост_Подтв, "Сбойный документ, доставлен и подтвержден");
            _descriptions.Add(IncomingDocumentStatus._10_DeliveredNotConfirmed, "Доставлен и не подтверждён");
            _descriptions.Add(IncomingDocumentStatus._20_DeliveredAndConfirmed, "Доставлен и подтверждён");
            _descriptions.Add(IncomingDocumentStatus._30_RefusedDelivery, "Отказ в доставке");
            _descriptions.Add(IncomingDocumentStatus._40_RefusedRegistration, "Отказ в регистрации");
            _descriptions.Add(IncomingDocumentStatus._50_Registered, "Зарегистрирован");
        }

        /// <summary>
        /// _20_DeliveredAndConfirmed returns "Доставлен и подтверждён", while an unnamed value such
        /// as (IncomingDocumentStatus)0 throws KeyNotFoundException.
        /// </summary>
        public static String GetDescriptionV2(this IncomingDocumentStatus source) {
            return _descriptions[source];
        }
    }
}
