/*
 * Holds one signature's fields as plain strings on a bindable view model. These auto-properties
 * raise no change notification themselves.
 */
using SelleVex.GeneralViewModels;

using System.Security.AccessControl;
namespace SelleVex.FormatSmdo
{
    public sealed class Sign30 : BaseBindableViewModel
    {
        public string KeyId { get; set; }

        public string Signer { get; set; }

        public string Signtime { get; set; }

        public string OperationType { get; set; }

        public string OrigSignature { get; set; }

        public string Data { get; set; }
    }
}
