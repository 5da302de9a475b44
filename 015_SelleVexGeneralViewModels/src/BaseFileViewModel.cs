using System.Windows.Media;

namespace SelleVex.GeneralViewModels
{
    /// <summary>
    /// Базовый класс вьюмоделей файлов.
    /// </summary>
    public abstract class BaseFileViewModel : ViewModelBase
    {
        /// <summary>
        ///Иконка приложения.
        /// </summary>
        public ImageSource AssociatedIcon { get; set; }
    }
}
