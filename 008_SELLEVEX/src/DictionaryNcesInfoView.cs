/*
 * Read-only display row for one dictionary: its kind, directory path, status and optional file
 * size. Kind is fixed by the constructor; the other values can be changed later.
 */
using System.Windows;

namespace SELLEVEX
{
    public sealed class DictionaryNcesInfoView
    {
        public string Kind
        {
            get;
            private set;
        }

        public string DirectoryPath
        {
            get;
            set;
        }

        public string Status
        {
            get;
            set;
        }

        public long? FileSize
        {
            get;
            set;
        }

        public DictionaryNcesInfoView(string kind, string directoryPath, string status, long? fileSize)
        {
            Kind = kind;
            DirectoryPath = directoryPath;
            Status = status;
            FileSize = fileSize;
        }
    }
}
