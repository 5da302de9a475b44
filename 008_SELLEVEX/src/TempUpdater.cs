/*
 * Global static switches that are read and written across the application. All four start as false
 * and have no synchronization.
 */
namespace SELLEVEX
{
    public static class TempUpdater
    {
        public static bool WriteLog
        {
            get;
            set;
        }

        public static bool ShowOnlyCurrentUserRecords
        {
            get;
            set;
        }

        public static bool ShowHD
        {
            get;
            set;
        }

        public static bool ShowAP
        {
            get;
            set;
        }
    }
}
