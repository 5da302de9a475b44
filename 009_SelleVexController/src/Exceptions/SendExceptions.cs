/*
 * Exception types for failures while sending an outgoing document. They cover files or ЭЦП missing
 * in БД ИПО or БД СЭД, a file or ЭЦП that changed since the request, a router refusing a file, a
 * ЭЦП or the whole packet, and an undetermined ОАИС document kind. Each type implements IErrorType
 * and keeps the given enum code in ErrCode. Its other constructor arguments go into read-only
 * properties, so a handler can read them without parsing Message. The message text is built from
 * those same arguments, and the enum code never appears in it.
 */
using SelleVex.Enumerates;
using SelleVex.FormatSmdo;
using System;

namespace SelleVex.Controller
{
    /// <summary>
    /// В БД ИПО нет файлов отправляемого документа
    /// </summary>
    public sealed class NoFileInMelviliaException : Exception, IErrorType
    {
        /// <summary>
        /// Takes only the code, and the message text is fixed, so nothing about the document is
        /// carried.
        /// </summary>
        public NoFileInMelviliaException(ErrorCode errCode) : base("В БД ИПО нет файлов для отправки")
        {
            ErrCode = errCode;
        }

        public ErrorCode ErrCode { get; }
    }

    /// <summary>
    /// В БД ИПО нет ЭЦП файла отправляемого документа
    /// </summary>
    public sealed class NoEdsInMelviliaException : Exception, IErrorType
    {
        /// <summary>
        /// The file name is kept both in the message and in FileName.
        /// </summary>
        public NoEdsInMelviliaException(string fileName, ErrorCode errCode) : base($"В файле {fileName} нет ЭЦП в БД ИПО")
        {
            FileName = fileName;
            ErrCode = errCode;
        }

        public string FileName { get; }
        public ErrorCode ErrCode { get; }
    }

    /// <summary>
    /// Файла отправляемого документа нет в БД СЭД
    /// </summary>
    public sealed class NoFileInSedException : Exception, IErrorType
    {
        /// <summary>
        /// FileIsn appears in the message in brackets after the file name.
        /// </summary>
        public NoFileInSedException(int fileIsn, string fileName, ErrorCode errCode) : base($"Файл {fileName} (ISN: {fileIsn}) отсутствует в БД СЭД")
        {
            FileIsn = fileIsn;
            FileName = fileName;
            ErrCode = errCode;
        }

        public int FileIsn { get; }
        public string FileName { get; }
        public ErrorCode ErrCode { get; }
    }

    /// <summary>
    /// ЭЦП файла отправляемого документа нет в БД СЭД
    /// </summary>
    public sealed class NoEdsInSedException : Exception, IErrorType
    {
        /// <summary>
        /// Isn and Owner belong to the ЭЦП, not the file, so the message reads "in file X ЭЦП (ISN:
        /// Isn): Owner is missing". AttachmentId is kept only as a property and is not in the
        /// message.
        /// </summary>
        public NoEdsInSedException(int isn, string owner, string fileName, string attachmentId, ErrorCode errCode)
            : base($"В БД СЭД в файле {fileName} отсутствует ЭЦП (ISN: {isn}): {owner}")
        {
            Isn = isn;
            Owner = owner;
            FileName = fileName;
            AttachmentId = attachmentId;
            ErrCode = errCode;
        }

        public int Isn { get; }
        public string Owner { get; }
        public string FileName { get; }
        public string AttachmentId { get; }
        public ErrorCode ErrCode { get; }
    }

    /// <summary>
    /// Файл изменился с момента отправки заявки (хэш не совпадает)
    /// </summary>
    public sealed class HashCompairingException : Exception, IErrorType
    {
        /// <summary>
        /// Same fields and shape as NoFileInSedException; only the message differs.
        /// </summary>
        public HashCompairingException(int fileIsn, string fileName, ErrorCode errCode) : base($"Изменился файл {fileName} (ISN: {fileIsn}) с момента отправки заявки")
        {
            FileIsn = fileIsn;
            FileName = fileName;
            ErrCode = errCode;
        }

        public int FileIsn { get; }
        public string FileName { get; }
        public ErrorCode ErrCode { get; }
    }

    /// <summary>
    /// ЭЦП файла изменилась с момента отправки заявки (хэш не совпадает)
    /// </summary>
    public sealed class EdsHashCompairingException : Exception, IErrorType
    {
        /// <summary>
        /// The argument order differs from NoEdsInSedException: the file name comes first here,
        /// then the ЭЦП ISN and owner.
        /// </summary>
        public EdsHashCompairingException(string fileName, int edsIsn, string edsOwner, string attachmentId, ErrorCode errCode)
            : base($"С момента отправки заявки в файле {fileName} изменилась ЭЦП (ISN: {edsIsn}): {edsOwner}")
        {
            FileName = fileName;
            EdsIsn = edsIsn;
            EdsOwner = edsOwner;
            AttachmentId = attachmentId;
            ErrCode = errCode;
        }

        public string FileName { get; }
        public int EdsIsn { get; }
        public string EdsOwner { get; }
        public string AttachmentId { get; }
        public ErrorCode ErrCode { get; }
    }

    /// <summary>
    /// Маршрутизатор не принял файл документа
    /// </summary>
    public sealed class FileSendException : Exception, IErrorType
    {
        /// <summary>
        /// errorCode is the router's string answer and errCode the enum value. Both are stored, the
        /// first in ErrorCode and the second in ErrCode; the message shows errorCode/errorText.
        /// </summary>
        public FileSendException(string errorCode, string errorText, int fileIsn, string fileName, ErrorCode errCode)
            : base($"Файл {fileName} (ISN: {fileIsn}) не принят маршрутизатором: {errorCode}/{errorText}")
        {
            ErrorCode = errorCode;
            ErrorText = errorText;
            FileIsn = fileIsn;
            FileName = fileName;
            ErrCode = errCode;
        }

        /// <summary>
        /// Код ответа маршрутизатора
        /// </summary>
        public string ErrorCode { get; }
        public string ErrorText { get; }
        public int FileIsn { get; }
        public string FileName { get; }
        /// <summary>
        /// The namespace qualifier separates the enum type from this class's string property
        /// ErrorCode.
        /// </summary>
        public Enumerates.ErrorCode ErrCode { get; }
    }

    /// <summary>
    /// Маршрутизатор не принял ЭЦП файла документа
    /// </summary>
    public sealed class EdsSendException : Exception, IErrorType
    {
        /// <summary>
        /// The file is identified by name and attachment id, not by ISN as in FileSendException.
        /// </summary>
        public EdsSendException(string responseCode, string errorMessage, string fileName, string attachmentId, ErrorCode errCode)
            : base($"ЭЦП к файлу {fileName} (attachId: {attachmentId}) не приняты маршрутизатором: {responseCode}/{errorMessage}")
        {
            ResponseCode = responseCode;
            ErrorMessage = errorMessage;
            FileName = fileName;
            AttachmentId = attachmentId;
            ErrCode = errCode;
        }

        public string ResponseCode { get; }
        public string ErrorMessage { get; }
        public string FileName { get; }
        public string AttachmentId { get; }
        public ErrorCode ErrCode { get; }
    }

    /// <summary>
    /// Маршрутизатор не принял пакет на обработку
    /// </summary>
    public sealed class SendPacketException : Exception, IErrorType
    {
        /// <summary>
        /// Concerns the packet as a whole, so it has no file fields.
        /// </summary>
        public SendPacketException(string responseCode, string errorMessage, ErrorCode errCode)
            : base($"Пакет не принят маршрутизатором на обработку: {responseCode}/{errorMessage}")
        {
            ResponseCode = responseCode;
            ErrorMessage = errorMessage;
            ErrCode = errCode;
        }

        public string ResponseCode { get; }
        public string ErrorMessage { get; }
        public ErrorCode ErrCode { get; }
    }

    /// <summary>
    /// Не определён вид (тип сообщения, форма ответа) документа ОАИС
    /// </summary>
    public sealed class GetDocKindException : Exception, IErrorType
    {
        /// <summary>
        /// Unlike the other types here, the whole message text comes from the caller.
        /// </summary>
        public GetDocKindException(string message, ErrorCode errCode) : base(message)
        {
            ErrCode = errCode;
        }

        public ErrorCode ErrCode { get; }
    }
}
