/*
 * Flat summary of a package. The package and confirmation ids are fixed at construction. The
 * message id, ack flag, outgoing registration numbers and dates for ack and document, raw JSON and
 * package kind can all be changed.
 */
using System;
using SelleVex.Enumerates;

namespace SelleVex.FormatSmdo
{
    /// <summary>
    /// Вроде как упрощенный вид пакета
    /// </summary>
    public class SimpleIncomePackage 
    {
        // Основные свойства.
        public SimpleIncomePackage(string packageId, string confirmId)
        {
            PackageId = packageId;
            ConfirmId = confirmId;
        }
        /// <summary>
        /// Get-only, so both ids can be set only through the constructor.
        /// </summary>
        public string PackageId { get; }
        public string ConfirmId { get; }

        // Дополнительные свйоства.
        public string MsgId { get; set; }
        public bool IsAck { get; set; }
        public string AckOutRegNum { get; set; }
        public DateTime? AckOutRegDat { get; set; }
        public string DocOutRegNum { get; set; }
        public DateTime? DocOutRegDat { get; set; }
        public string SourceJson { get; set; }
        public PackageTypeKind Kind { get; set; }
    }
}
