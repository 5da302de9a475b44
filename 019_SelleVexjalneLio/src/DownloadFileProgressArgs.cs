/*
 * Event data carrying a total size and an amount downloaded so far, both fixed when the object is
 * constructed.
 */
using System;

namespace SelleVex.jalneLio
{
    public sealed class DownloadFileProgressArgs : EventArgs
    {
        public DownloadFileProgressArgs(long totalBytes, long downloadedBytes)
        {
            TotalBytes = totalBytes;
            DownloadedBytes = downloadedBytes;
        }
        public long TotalBytes { get; }
        public long DownloadedBytes { get; }
    }
}
