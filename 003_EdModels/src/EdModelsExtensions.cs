/*
 * Compares two-part major.minor versions and treats the minor number like a decimal fraction. Both
 * minors are right-padded with zeros to the same digit count, then the major numbers decide first
 * and the padded minors break ties. GetVersion builds such a version from an assembly's version.
 */
using System.Linq;

namespace EdModels
{
    public static class EdModelsExtensions
    {
        public static bool IsNewerThan(this IVersionContainer source, IVersionContainer vi)
        {
            int n3, n4;
            // Pads only the shorter minor, so minors 5 and 12 become 50 and 12, and 1.5 counts as
            // newer than 1.12.
            FixNumberLeveling(source.Minor, vi.Minor, out n3, out n4);
            if (source.Major > vi.Major)
            {
                return true;
            }
            if (source.Major < vi.Major)
            {
                return false;
            }
            if (n3 > n4)
            {
                return true;
            }
            return false;
        }

        public static bool IsNewerThanOrEqual(this IVersionContainer source, IVersionContainer vi)
        {
            int n3, n4;
            FixNumberLeveling(source.Minor, vi.Minor, out n3, out n4);
            // Identical raw major and minor values return true before any padded comparison is
            // reached.
            if (source.Major == vi.Major && source.Minor == vi.Minor)
            {
                return true;
            }
            if (source.Major > vi.Major)
            {
                return true;
            }
            if (source.Major < vi.Major)
            {
                return false;
            }
            if (n3 > n4)
            {
                return true;
            }
            return false;
        }
        public static void FixNumberLeveling(int v1, int v2, out int n1, out int n2)
        {
            n1 = v1;
            n2 = v2;
            var s1 = v1.ToString();
            var s2 = v2.ToString();
            if (s1.Length == s2.Length)
            {
                return;
            }

            if (s1.Length > s2.Length)
            {
                // Trailing zeros scale the shorter value up by a power of ten, so 7 against 123
                // gives 700.
                var zero = Enumerable.Repeat("0", s1.Length - s2.Length).ToArray();
                var f = s2 + string.Join("", zero);
                n2 = int.Parse(f);
                return;
            }

            if (s1.Length < s2.Length)
            {
                var zero = Enumerable.Repeat("0", s2.Length - s1.Length).ToArray();
                var f = s1 + string.Join("", zero);
                n1 = int.Parse(f);
                return;
            }
        }

        public static AppVersionInfo GetVersion(this System.Reflection.Assembly asm)
        {

            // The build and revision parts of the assembly version are dropped, and only major and
            // minor carry over.
            var v = asm.GetName().Version;

            return new AppVersionInfo(v.Major, v.Minor);

        }
    }

}
