/*
 * Empty abstract base marking the view models of incoming-document folders.
 */
namespace SELLEVEX.View.UserControls.FoldersViewModels;
internal abstract class BaseFolderIn : BaseLogicFolder
{
}
