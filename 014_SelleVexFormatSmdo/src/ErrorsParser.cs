namespace SelleVex.FormatSmdo
{
    using Newtonsoft.Json;

    public static class ErrorsParser
    {
        public static string GetError(string answer)
        {
            string result; 
            if (TryParseToErrorMessage(answer, out result)) return result;
            if (TryParseToError(answer, out result)) return result;
            return answer;
        }

        /// <summary>
        /// "{\r\n    \"fault\": {\r\n
        /// \"code\": \"000002\",\r\n
        /// \"message\": \"EDI_SEC002. Ошибка аутентификации\",\r\n
        /// \"description\": \"Идентификатор учреждения не задан в заголовках запроса или не существует в кластере Адаптера\"\r\n    }\r\n}"
        /// </summary>
        private static bool TryParseToErrorMessage(string answer, out string result)
        {
            result = string.Empty;
            if (string.IsNullOrEmpty(answer)) return false;
            try
            {
                var errorMessage = JsonConvert.DeserializeObject<Fault>(answer);
                result = errorMessage?.ErrorMessage?.Description ?? string.Empty;
                return errorMessage?.ErrorMessage != null;
            }
            catch 
            {
                return false;
            }
            
        }

        /// <summary>
        /// "{
        ///   \"message\": \"message does not conform to schema\"
        /// }"
        /// </summary>
        private static bool TryParseToError(string answer, out string result)
        {
            result = string.Empty;
            if (string.IsNullOrEmpty(answer)) return false;
            try
            {
                var err = JsonConvert.DeserializeObject<Error>(answer);
                result = err?.Message ?? string.Empty;
                return err != null;
            }
            catch 
            {
                return false;
            }
            
        }
    }
}
