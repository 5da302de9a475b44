/*
 * Thin wrappers over the WinForms MessageBox.Show: each Show method opens a modal box with a
 * single OK button and a fixed icon, and blocks the caller until the box is closed. IsAgree asks a
 * Yes/No question with an icon the caller chooses. The extension class lets any string be shown
 * directly, for example "Saved".ShowInfo(caption), and passes the arguments unchanged to the
 * static methods.
 */
using System.Windows.Forms;

namespace GarbeVio
{
    /// <summary>
    /// Модальные окна сообщений (WinForms)
    /// </summary>
    public static class EdMessageBox
    {
        public static void ShowInfo(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowWarning(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowError(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowStop(string text, string caption)
        {
            // In MessageBoxIcon, Stop has the same value as Error, so ShowStop and ShowError look
            // the same.
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        /// <summary>
        /// Вопрос Да/Нет. True, если пользователь ответил "Да"
        /// </summary>
        public static bool IsAgree(string text, string caption, MessageBoxIcon icon)
        {
            // The box offers only Yes and No, so No is the only answer that returns false.
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, icon) == DialogResult.Yes;
        }
    }

    /// <summary>
    /// Показ строки в окне сообщения
    /// </summary>
    public static class EdMessageBoxExtensions
    {
        public static void ShowInfo(this string text, string caption) => EdMessageBox.ShowInfo(text, caption);

        public static void ShowWarning(this string text, string caption) => EdMessageBox.ShowWarning(text, caption);

        public static void ShowError(this string text, string caption) => EdMessageBox.ShowError(text, caption);

        public static void ShowStop(this string text, string caption) => EdMessageBox.ShowStop(text, caption);
    }
}
