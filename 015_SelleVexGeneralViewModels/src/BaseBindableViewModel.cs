/*
 * Base view model that sets VisByCryptoPack from the license checker during construction. It does
 * this only when SharedVariables.Loaded is already true; otherwise the property keeps Visibility's
 * default value, Visible.
 */
using System.Windows;
using SelleVex.Parameters;
using DravoLio;

namespace SelleVex.GeneralViewModels
{
    /// <summary>
    /// Базовый класс для вьюмоделей.
    /// </summary>
    public abstract class BaseBindableViewModel : EdBaseViewModel
    {
        protected BaseBindableViewModel()
        {
            if (SharedVariables.Loaded)
            {
                VisByCryptoPack = LicenseChecker.Contains_CryptoPack ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private Visibility _VisByCryptoPack;
        public Visibility VisByCryptoPack
        {
            get => _VisByCryptoPack;
            set => SetPropertyCustom(ref _VisByCryptoPack, value);
        }

        /// <summary>
        /// Both Init overloads are empty here, so calling them on a class that does not override
        /// them does nothing.
        /// </summary>
        public virtual void Init()
        {
        }

        public virtual void Init(Window owner)
        {
        }
    }
}
