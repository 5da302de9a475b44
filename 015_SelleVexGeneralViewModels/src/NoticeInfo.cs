/*
 * Immutable record of one format-and-logic check error notice, cut down to the fields the main
 * table shows: error code, message id, registration number and date, and packet kind. Every value
 * is passed once to the constructor and exposed through get-only properties, so a row cannot
 * change after it is built.
 */
using System;

using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
    /// <summary>
    /// Выделяет только необходимые данные из поставленного в конструктор сообщения форматно-логического контроля об ошибке.
    /// Используется для отображения в таблице в панели "Основная"
    /// </summary>
    public sealed class NoticeInfo
    {
        public NoticeInfo(ErrorCode errCode, string msgId, string regNum, DateTime? regDate, PacketKind packetKind)
        {
            ErrorCode = errCode;
            MessageGuid = msgId;
            RegNumber = regNum;
            // RegDate is nullable and is stored as passed, so a notice without a document date
            // keeps null.
            RegDate = regDate;
            PacketKind = packetKind;
        }

        public PacketKind PacketKind { get; }
        /// <summary>
        /// Код ошибки. Используется для создания сообщения в случае реального появления в приложении.
        /// </summary>
        public ErrorCode ErrorCode { get; }
        /// <summary>
        /// Ид выпуска, указанного в АИС, для которого было сформировано первоначальное уведомление
        /// </summary>
        public string MessageGuid { get; }
        /// <summary>
        /// Номер документа, указанного в АИС, для которого было сформировано первоначальное уведомление
        /// </summary>
        public string RegNumber { get; }
        /// <summary>
        /// Дата документа, указанного в АИС, для которого было сформировано первоначальное уведомление
        /// </summary>
        public DateTime? RegDate { get; }
    }
}
