/*
 * View model for the About window, which adds nothing to its base window view model.
 */
using SelleVex.Parameters;

namespace SELLEVEX.View.Windows
{
    public class AboutWindow_ViewModel : BaseWindowViewModel
    {
        public AboutWindow_ViewModel()
        {
            
        }
    }
}
