/*
 * Process-wide flag that the database size check reads and sets, so the check is skipped once the
 * flag is set.
 */
using Microsoft.Win32;

namespace SelleVex
{
    public static class SizeFlagChecker
    {
        public static bool SizeChecked { get; set; } = false;
    }
}
