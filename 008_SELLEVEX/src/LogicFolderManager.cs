/*
 * Opens a package folder through the shell. Any failure to start it is reported to the user as the
 * folder being missing.
 */
using SelleVex.UI.MessageBox;
using System.Diagnostics;
using static SelleVex.UI.MessageBox.DialogFactory;

namespace SELLEVEX
{
    internal static class LogicFolderManager
    {
        public static void OpenPackageFolder(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch
            {
                ShowMessage($"Каталог \"{path}\" отсутствует.", MelviliaMsgBoxFlags.Error);
            }
        }
    }
}
