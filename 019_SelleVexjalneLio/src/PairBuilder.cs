/*
 * Joins login and password with a colon, treating null as empty, and Base64-encodes the bytes. For
 * example, login "a" with null password encodes "a:".
 */
using SelleVex.Extensions;


namespace SelleVex.jalneLio
{
    public static class PairBuilder
    {
        public static string GetApkLoginPassPair(string login, string pass)
        {
            string all = (login ?? string.Empty) + ":" + (pass ?? string.Empty);
            byte[] block = all.ConvertToByteArray();
            return block.ConvertToBase64String();
        }
    }
}
