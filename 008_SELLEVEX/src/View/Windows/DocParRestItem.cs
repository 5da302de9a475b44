/*
 * Holds one row of document data with a single editable value. Only DocParValue raises change
 * notification, through SetPropertyCustom. The other properties are plain, so a bound view does
 * not see later changes to them.
 */
using System;
using GarbeVio;
using DravoLio;

namespace SELLEVEX.View.Windows
{
    public sealed class DocParRestItem : EdBaseViewModel
    {
        /// <summary>
        /// Id в In_Receipts
        /// </summary>
        public Int32 RegId { get; set; }

        /// <summary>
        /// Дата получения сообщения
        /// </summary>
        public DateTime ReceivedTs { get; set; }

        /// <summary>
        /// Идентификатор сообщения
        /// </summary>
        public String PackageId { get; set; }

        /// <summary>
        /// № документа 
        /// </summary>
        public String Number { get; set; }

        /// <summary>
        /// Дата документа
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Isn документа
        /// </summary>
        public Int32 Isn { get; set; }

        /// <summary>
        /// A public backing field: writing to it directly skips the notification that the
        /// DocParValue setter raises.
        /// </summary>
        public String _DocParValue;

        public String DocParValue
        {
            get => _DocParValue;
            set => this.SetPropertyCustom(ref _DocParValue, value);
        }
    }
}
