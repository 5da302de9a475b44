/*
 * Declares selectable items that also report a hidden level.
 */
using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
    public interface IHiddenItem : ISelectableItem
    {
        HiddenLevelKind HiddenLevel { get; }
    }
}
