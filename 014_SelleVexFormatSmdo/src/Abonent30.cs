/*
 * Bindable model of a message participant: identifier, type, name, organization and application
 * ids, and a list of tags. All members are plain auto-properties.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;
    using SelleVex.GeneralViewModels;

    public sealed class Abonent30 : BaseBindableViewModel
    {
        public string IdAbonent { get; set; }
        public string TypeAbonent { get; set; }
        public string Name { get; set; }
        public string OrgId { get; set; }
        public string ApplicationId { get; set; }
        public List<string> Tags { get; set; }
    }
}
