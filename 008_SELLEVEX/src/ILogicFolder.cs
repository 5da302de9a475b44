using SELLEVEX.View.UserControls.FoldersViewModels;
using System.Windows;

namespace SELLEVEX
{
    /// <summary>Представляет логику папки.</summary>
    public interface ILogicFolder
    {
        /// <summary>Обновить логику папки из кэша.</summary>
        /// <param name="folderKind">Вид папки.</param>
        void RefreshFromCache(FolderKinds folderKind);

        /// <summary>Устанавливает видимость.</summary>
        /// <param name="visibility">Видимость.</param>
        void SetVisibility(Visibility visibility);

        /// <summary>Получает количество документов отображающихся в папке.</summary>
        /// <returns>Количество документов.</returns>
        string GetDocCount();
    }
}
