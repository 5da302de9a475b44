using System;

namespace GarbeVio
{
    public static class EdDateTimeExtensions
    {
        /// <summary>
        /// если сюда передать что-то что может быть привезено к типу DateTime, он вернет. Иначе обнулит его." + \r\n + "Использовать с осторожностью, SQL всегда возвращает DateTime
        /// </summary>
        public static DateTime TryGetDateTime(this object source)
        {
            DateTime noResultDate = default;

            if (source is DateTime dt1) return dt1;

            bool parsed = DateTime.TryParse(source?.ToString(), out DateTime dt2);

            if (parsed) return dt2;

            return noResultDate;
        }

        /// <summary>
        /// если сюда передать что-то что может быть привезено к типу DateTime, он вернет. Иначе вернет null.
        /// </summary>
        public static DateTime? TryGetDateTimeN(object source)
        {
            DateTime? noResultDate = null;

            if (source is DateTime dt1) return dt1;

            bool parsed = DateTime.TryParse(source?.ToString(), out DateTime dt2);

            if (parsed) return dt2;

            return noResultDate;
        }
    }
}
