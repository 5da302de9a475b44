/*
 * Base of the window view models: a bindable view model with the window title.
 */
using SelleVex.GeneralViewModels;

namespace SELLEVEX.View.Windows
{
    public abstract class BaseWindowViewModel : BaseBindableViewModel
    {
        private string _WindowTitle;

        /// <summary>
        /// Заголовок окна
        /// </summary>
        public string WindowTitle
        {
            get => _WindowTitle;
            set => SetPropertyCustom(ref _WindowTitle, value);
        }
    }
}
