/*
 * Icons of file types for the file lists of the folders: the small shell icon associated with the
 * file's extension, read once per extension and kept. A name the shell gives no icon for yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SELLEVEX
{
    internal static class IconManager
    {
        /// <summary>
        /// The key comparer ignores case, so ".TXT" and ".txt" share one entry; a null result is
        /// stored too, so an extension with no icon is not asked for again.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> _icons = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Иконка, связанная в системе с расширением файла
        /// </summary>
        public static ImageSource GetIcon(string fileName)
        {
            // A name with no extension gives the empty string, and that string is cached as a key
            // of its own.
            string ext = Path.GetExtension(fileName ?? string.Empty);
            if (_icons.TryGetValue(ext, out ImageSource icon))
                return icon;

            try
            {
                var info = new SHFILEINFO();
                // The file need not exist: SHGFI_USEFILEATTRIBUTES makes the shell answer from the
                // made-up name "file"+ext and the normal-file attribute alone.
                SHGetFileInfo("file" + ext, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info),
                    SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);
                if (info.hIcon != IntPtr.Zero)
                {
                    try
                    {
                        // The native handle is released in finally whether or not the conversion
                        // succeeds; Freeze makes the cached image read-only so it can be shared
                        // across threads.
                        icon = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        icon.Freeze();
                    }
                    finally
                    {
                        DestroyIcon(info.hIcon);
                    }
                }
            }
            catch
            {
                icon = null;
            }

            _icons[ext] = icon;
            return icon;
        }

        /// <summary>
        /// Flag values of the shell's SHGetFileInfo call: return an icon handle, use the small
        /// size, and take the given attributes instead of reading the disk.
        /// </summary>
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        /// <summary>
        /// Sequential layout with fixed Unicode buffers of 260 and 80 characters, so that
        /// Marshal.SizeOf gives the size passed as cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
