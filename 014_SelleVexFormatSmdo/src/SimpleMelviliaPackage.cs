/*
 * Display row for a stored package. Kind, id, package id and creation date are fixed by the
 * constructor. Status, ack failure flag, message id, registration data and file count can change.
 * StatusOrFailed turns these into a label.
 */
using System;
using SelleVex.Enumerates;

namespace SelleVex.FormatSmdo
{

    public sealed class SimpleMelviliaPackage
    {
        public SimpleMelviliaPackage(PackageTypeKind kind, int id, string packageId, DateTime createDate)
        {
            Kind = kind;
            Id = id;
            PackageId = packageId;
            CreateDate = createDate;
        }

        // Основные не изменяемые свойства.
        public PackageTypeKind Kind { get; }
        public int Id { get; }
        public string PackageId { get; }
        public DateTime CreateDate { get; }

        // Данное состояние может меняться.
        public IncomingDocumentStatus MsgStatus { get; set; }
        public bool AckIsFailed { get; set; } // Накладываем состояния квитанции похоже...

        /// <summary>
        /// For the Документ kind the label is "Документ: " plus MsgStatus's GetDescriptionV2 text.
        /// Every other kind shows the ack result, so AckIsFailed true gives "Квитанция: Ошибка".
        /// </summary>
        public string StatusOrFailed
        {
            get
            {
                if (Kind == PackageTypeKind.Документ) return "Документ: " + MsgStatus.GetDescriptionV2();
                else return AckIsFailed ? "Квитанция: Ошибка" : "Квитанция: успешно";
            }
        }

        // Дополнительные свойства.
        public string MsgId { get; set; }
        public string OutRegNum { get; set; }
        public DateTime? OutRegDat { get; set; }

        // Инфо по вложенияем.
        public int FilesCnt { get; set; }
    }
}
