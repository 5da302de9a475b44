/*
 * Executor entry: responsibility kind, task text, organization and a non-nullable deadline, which
 * reads as DateTime.MinValue when absent.
 */
namespace SelleVex.FormatSmdo
{
    using System;
    using Newtonsoft.Json;

    public sealed class InExecutor30
    {
        public InResponsibleKind30 Responsible { get; set; }
        public string Task_Specified { get; set; }
        public DateTime Deadline { get; set; }
        public InOrganization30 Organization { get; set; }
    }
}
