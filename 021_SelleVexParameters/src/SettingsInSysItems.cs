/*
 * Joins a login and password as login:pass and returns the Base64 text of that string's bytes.
 */
namespace SelleVex.Parameters
{
    using Extensions;
    
    public sealed class SettingsInSysItems
    {
        internal SettingsInSysItems(){}       
        
        #region Methods ✔
        public string GetApkLoginPassPair(string login, string pass)
        {
            // A null login or pass becomes empty, so two nulls still give the string ":".
            var pair = (login ?? string.Empty) + ":" + (pass ?? string.Empty);
            var bytes = pair.ConvertToByteArray();

            return bytes.ConvertToBase64String();
        }
        #endregion
    }
}
