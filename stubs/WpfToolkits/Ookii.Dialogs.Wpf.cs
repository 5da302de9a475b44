// Замена VistaFolderBrowserDialog из Ookii.Dialogs.Wpf. Пакета нет в реестре: здесь только члены, которые вызывает
// SELLEVEX (SelectedPath, ShowDialog), поверх стандартного диалога выбора папки Windows Forms.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>
    /// Диалог выбора папки.
    /// </summary>
    public class VistaFolderBrowserDialog
    {
        /// <summary>
        /// Выбранная папка (до показа — папка, с которой диалог начинает).
        /// </summary>
        public string SelectedPath { get; set; } = string.Empty;

        /// <summary>
        /// Показывает диалог; true — папка выбрана (она в <see cref="SelectedPath"/>).
        /// </summary>
        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = SelectedPath;
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
