using System;
using System.IO;

namespace GarbeVio
{
    public static class Base64Helper
    {
        /// <summary>
        /// получает файл в виде base64. Если попалась привычная подпись вроде PEM PKCS7, то удаляет эти расширения.
        /// </summary>
        public static string GetSigInBase64(string sigFilePath)
        {
            string preResult = File.ReadAllText(sigFilePath);

            string result = preResult;

            if (preResult.ContainsIgnoreCase("PKCS7"))
            {
                result = result.RemovePkcs7Headers();

                result = result.RemoveReturns();

                return result;
            }
            else
            {
                result = result.RemoveReturns();

                if (!result.IsBase64String())
                {
                    // WHERE IS NO HEADERS PKCS7 - CONVERT TO BASE64 RAW INCODING

                    result = Convert.ToBase64String(File.ReadAllBytes(sigFilePath));

                    return result;
                }
            }

            return result;
        }
    }
}
