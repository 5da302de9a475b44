/*
 * Empty view model for the selection window; all behaviour comes from BaseWindowViewModel.
 */
using DravoLio;
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.Parameters;



namespace SELLEVEX.View.Windows
{
    public sealed class SelectionWindow_ViewModel : BaseWindowViewModel
    {
        public SelectionWindow_ViewModel()
        {
            
        }
    }
}
