/*
 * Bindable key/value pair of strings; its auto-properties do no validation and raise no
 * notification of their own.
 */
namespace SelleVex.FormatSmdo
{
    using SelleVex.GeneralViewModels;

    public sealed class AddProp30 : BaseBindableViewModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
