namespace SelleVex.MelviliaDatabase.Poco.Bases
{
	using System.Text.RegularExpressions;

	/// <summary>
    /// Таблица с полученными сообщениями от СМДО.
    /// </summary>
    public abstract class Base_In_Message : BaseAuditableEntity
    {
        /// <summary>
        /// Метод обрезает строку, при этом отсекая длинные пробелы. 
        /// Если после отсечения длина всё равно больше, чем допустимая, 
        /// то последние 3 создаваемых символа будут '...'.
        /// </summary>
        /// <param name="value">строка</param>
        /// <param name="maxLength">максимально допустимая длина</param>
        protected void CutString(ref string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return;
            if (maxLength < 4) return;
            if (value.Length <= maxLength) return;

            var str = Regex.Replace(value, @"\s+", " ");
            if (str.Length > maxLength)
                str = str.Substring(0, maxLength - 3) + "...";

            value = str;
        }
    }
}
