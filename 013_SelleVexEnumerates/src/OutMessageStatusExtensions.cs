/*
 * Maps OutMessageStatus values to full Russian phrases held in a dictionary that the static
 * constructor fills once. Lookups read only this table.
 */
namespace SelleVex.Enumerates {
    using System;
    using System.Collections.Generic;

    public static class OutMessageStatusExtensions {
        static readonly Dictionary<OutMessageStatus, string> _descriptions;

        static OutMessageStatusExtensions() {
            // The capacity of 5 is only a starting size; the eleven Add calls make the dictionary
            // grow.
            _descriptions = new Dictionary<OutMessageStatus, string>(5);
            _descriptions.Add(OutMessageStatus.ЗаявкаНеПринятаМарш, "Заявка не принята маршрутизатором");
            _descriptions.Add(OutMessageStatus.ЗаявкаПринятаМарш, "Заявка принята маршрутизатором");
            _descriptions.Add(OutMessageStatus.ИдетОтправДокум, "Идет отправка документа");
            _descriptions.Add(OutMessageStatus.НевозмСформирЗапрос, "Невозможно сформировать запрос");
            _descriptions.Add(OutMessageStatus.ОтправДокумНеВыпол, "Отправка документа не выполнена");

            // The group from ЗапросНаОстановОтправДокум to ДокумУспешнОтправл is added after the
            // first five. A member repeated across the groups would make Add throw and fail type
            // initialization.
            _descriptions.Add(OutMessageStatus.ЗапросНаОстановОтправДокум, "Запрос на остановку отправки документов");
            _descriptions.Add(OutMessageStatus.ОтправДокумОстановПользов, "Отправка документа остановлена пользователем");
            _descriptions.Add(OutMessageStatus.ОтправДокумПродолжПользов, "Отправка документа продолжена пользователем");
            _descriptions.Add(OutMessageStatus.ЗаявкаНеУдаленаНаМарш, "Заявка не удалена на маршрутизаторе");
            _descriptions.Add(OutMessageStatus.ЗаявкаУдаленаНаМарш, "Заявка удалена на маршрутизаторе");
            _descriptions.Add(OutMessageStatus.ДокумУспешнОтправл, "Документ успешно отправлен");
        }

        /// <summary>
        /// An OutMessageStatus value without an entry here throws KeyNotFoundException instead of
        /// returning text.
        /// </summary>
        public static String GetDescriptionV2(this OutMessageStatus source) {
            return _descriptions[source];
        }
    }
}
