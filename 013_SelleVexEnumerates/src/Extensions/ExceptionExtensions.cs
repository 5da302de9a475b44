namespace SelleVex.Extensions {
    using System;
    using System.Collections.Generic;

    public static class ExceptionExtensions {
        /// <summary>
        /// Тексты исключения и всех вложенных исключений, каждый с новой строки
        /// </summary>
        public static String GetAllMessagesInString(this Exception ex) {
            if (ex == null) return null;

            var messages = new List<String>();
            for (var e = ex; e != null; e = e.InnerException)
                messages.Add(e.Message);

            return String.Join(Environment.NewLine, messages);
        }

        /// <summary>
        /// Первое в цепочке вложенных исключение указанного типа, иначе null
        /// </summary>
        public static Exception SearchExceptionByType(this Exception ex, Type type) {
            for (var e = ex; e != null; e = e.InnerException)
                if (type.IsInstanceOfType(e)) return e;

            return null;
        }
    }
}
