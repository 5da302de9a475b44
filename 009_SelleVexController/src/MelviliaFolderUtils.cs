/*
 * Recreates the folders the application expects under its configured log, temp and dictionary
 * roots, adding some subfolders only when the license check allows, and checks that a root path is
 * short enough. Directory.CreateDirectory also creates missing parent folders and does nothing
 * when a folder already exists, so each method can run repeatedly.
 */
namespace SelleVex.Controller
{
  using System.Data.Entity;
  using System.IO;
  using SelleVex.GeneralViewModels;
  using SelleVex.MelviliaDatabase;
  using SelleVex.Parameters;

  public static class MelviliaFolderUtils
  {
    const int ROOT_FOLDER_MAX_LENGTH = 140;

    /// <summary>
    /// Extensions are stored with their leading dot and in lower case.
    /// </summary>
    internal static string[] arcsExts = { ".cab", ".7z", ".rar", ".zxml", ".arj", ".zip" };

    public static void RestoreAllFolders()
    {
      // The log folders are restored before the temp folder, and dictionary folders are not
      // restored here.
      Restore_Folder_Logs();

      Directory.CreateDirectory(SharedSettings.FolderTemp);
    }

    public static void Restore_Folder_Logs()
    {
      Directory.CreateDirectory(Path.Combine(SharedSettings.FolderLogs, "DICT"));

      // The extra subfolder exists only while this license flag is set.
      if (LicenseChecker.Contains_OAIS_ANY)
        Directory.CreateDirectory(Path.Combine(SharedSettings.FolderLogs, "NOTICE"));
    }

    public static void Restore_Dictionaries_Folders()
    {
      Directory.CreateDirectory(Path.Combine(SharedSettings.DictionaryRootFolder, "DocumentKind"));
      Directory.CreateDirectory(Path.Combine(SharedSettings.DictionaryRootFolder, "FileType"));
      Directory.CreateDirectory(Path.Combine(SharedSettings.DictionaryRootFolder, "Organization"));

      if (LicenseChecker.Contains_OAIS_ANY)
      {
        Directory.CreateDirectory(Path.Combine(SharedSettings.DictionaryRootFolder, "IDAdminProc"));
      }
    }

    public static string TryCreateDirectory(string newPath)
    {
      // A 141-character path returns the message, while exactly 140 returns null; null means the
      // path is acceptable, and a null newPath throws.
      if (newPath.Length > ROOT_FOLDER_MAX_LENGTH)
        return string.Format("Длина пути к корневому каталогу не должна превышать {0} символов.", ROOT_FOLDER_MAX_LENGTH);

      return null;
    }
  }
}
