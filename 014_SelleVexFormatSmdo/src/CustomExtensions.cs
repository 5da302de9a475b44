/*
 * Serializes any IApkObject to JSON text through JsonConvert.SerializeObject with default
 * settings.
 */
using Newtonsoft.Json;

namespace SelleVex.FormatSmdo
{
    public static class CustomExtensions
    {
        public static string ToJson(this IApkObject obj)
        {
            var ret = JsonConvert.SerializeObject(obj);
            return ret;
        }
    }
}
