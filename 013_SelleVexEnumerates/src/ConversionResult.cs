/*
 * Lists the outcomes of a file conversion, and each member carries a Russian Description attribute
 * that reflection can read. DidNotConvert is 0, so it is the default value.
 */
namespace SelleVex.Enumerates {
    using System.ComponentModel;

    public enum ConversionResult {
        [Description("Файл не конвертировался")]
        DidNotConvert = 0,
        [Description("Файл изначально имеет формат pdf-A1/A2 или сконвертирован в pdf-A1")]
        PDFA1FormatIsAvailable = 1,
        [Description("Ошибка при конвертации")]
        ConversionError = 2,
        [Description("Формат файла не поддерживается для конвертации")]
        ConversionNotSupported = 3
    }
}
