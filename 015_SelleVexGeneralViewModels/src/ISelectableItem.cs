/*
 * Declares a read-only selection flag that selectable items expose to callers.
 */
namespace SelleVex.GeneralViewModels
{
    public interface ISelectableItem
    {
        bool IsSelected { get; }

    }
}
