/*
 * Manages a temporary folder for unloading document previews, holding one document at a time. A
 * new document id wipes the shared Preview folder, creates a fresh subfolder named by a GUID, and
 * empties the map of file ids. IsFileExist and AddFileToHashPaths read and fill that map for the
 * current folder.
 */
using SelleVex.Parameters;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO;

namespace SELLEVEX.Logic
{
    public static class PreviewHelper
    {
        static Dictionary<int, string> hashFilesPaths = new Dictionary<int, string>();

        private static string previewUnloadPath { get; set; } = string.Empty;
        /// <summary>
        /// Static field initializers run before the static constructor, so this path is already set
        /// when CreateHashFolder first runs.
        /// </summary>
        static string previewFolderPath = $"{SharedSettings.FolderTemp}\\Preview";

        /// <summary>
        /// Starts at -1, so the first request for any other id builds a new folder, even though the
        /// static constructor has already made one.
        /// </summary>
        private static int currentDocIsnForPreview { get; set; } = -1;

        static PreviewHelper()
        {
            CreateHashFolder();
        }

        public static string GetPreviewUnloadPath(int docId)
        {
            if (currentDocIsnForPreview == docId)
                return previewUnloadPath;

            // Example: ids 5, 5, 7 give a new folder for 5, then the same path again, then a wipe
            // that deletes 5's files and a new folder for 7.
            CreateHashFolder();
            currentDocIsnForPreview = docId;

            return previewUnloadPath;
        }


        private static string CreateHashFolder()
        {
            // Clearing comes first, so the previous document's folder is gone before the new one
            // is created.
            ClearPreviewFolder();

            hashFilesPaths.Clear();

            previewUnloadPath = CreateDocHashDir();

            return previewUnloadPath;
        }

        private static string CreateDocHashDir()
        {
            var path = $"{previewFolderPath}\\{Guid.NewGuid()}";

            Directory.CreateDirectory(path);

            return path;
        }

        public static bool IsFileExist(int fileId, out string path)
        {
            path = string.Empty;
            if (hashFilesPaths.ContainsKey(fileId))
            {
                path = hashFilesPaths[fileId];
                return true;
            }

            return false;
        }


        public static void AddFileToHashPaths(int fileId, string filePath)
        {
            // Ids need to be unique only within the current document, because the map is emptied
            // on each document switch; a repeated id throws.
            if (!hashFilesPaths.ContainsKey(fileId))
                hashFilesPaths.Add(fileId, filePath);
            else
                throw new Exception($"При добавлении файла в коллекцию файл с таким id уже присутствовал. fileId - {fileId}, filePath - {filePath}");
        }

        private static void ClearPreviewFolder()
        {
            if (Directory.Exists(previewFolderPath))
            {
                try
                {
                    DirectoryInfo info = new DirectoryInfo(previewFolderPath);

                    foreach (FileInfo file in info.GetFiles())
                    {
                        try
                        {
                            // Each delete swallows its own error, so a locked file or folder is
                            // left behind without stopping the rest.
                            file.Delete();
                        }
                        catch
                        {
                        }
                    }
                    foreach (DirectoryInfo subDirectory in info.GetDirectories())
                    {
                        try
                        {
                            subDirectory.Delete(true);
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
