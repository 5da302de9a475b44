namespace SelleVex.Parameters
{
    #region Класс FileOutError - ошибки при выходящих файлов
    /// <summary>
    /// Ошибки при приготовлении выходящих файлов для рассылки
    /// </summary>
    public enum FileOutError
    {
        /// <summary>Отсутствует расширение выходящего файла</summary>
        NoExtension,
        /// <summary>Проблемы с расширением выходящего файла</summary>
        InvalidExtension,
        /// <summary>Два файла с одним именем</summary>
        NameDuplication,
        /// <summary>Нулевая длина файла</summary>
        ZeroSize,
        /// <summary>Ошибки в имени выходящего файла (отсутствует, несоответствие маске, опасные символы, длины)</summary>
        InvalidFileName
    }
    #endregion
}
