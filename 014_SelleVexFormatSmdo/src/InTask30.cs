/*
 * Holds one incoming task: its number, registration and copy kinds, text, confidentiality,
 * references, author organizations, deadline, transferred file and executor.
 */
using System.Collections.Generic;
using System;
namespace SelleVex.FormatSmdo
{
    public sealed class InTask30
    {
        public string idnumber { get; set; }

        public TaskRegKind task_reg { get; set; }

        public TaskCopyKind task_copy { get; set; }

        public string kind { get; set; }

        public string task_text { get; set; }

        public InConfident30 confident { get; set; }

        public List<InReferred30> referred { get; set; }

        public List<InAuthorOrganization30> authorOrganization { get; set; }

        public InTaskNumber30 taskNumber { get; set; }

        /// <summary>
        /// deadline is a non-nullable DateTime, so a missing value ends up as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime deadline { get; set; }

        public InDocTransfer30 docTransfer { get; set; }

        public InExecutor30 executor { get; set; }
    }
}
