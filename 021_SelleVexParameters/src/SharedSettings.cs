using SylaVia;
using GarbeVio;
using Newtonsoft.Json;
using System.Windows;


/// <summary>
/// Макро-объект класса, в котором ранее хранились широко используемые параметры.
/// Ранее в этих двух файлах присутствовали смежные по смыслу классы.
/// Теперь разделены на два и помещены совсем в другие, логические (по смыслу) модули.
/// Незадействованные параметры тоже удалены - это сделано не только
/// для очистки объекта SharedData, но и для удаления мусорных записей в ранее созданных файлах настроек *.json.
/// Мусор - записи об отсутствующих (уже или пока) опциях в файле, если только когда-то
/// не был переподключен лицензионный ключ, в котором опции отсутствуют - это будет мусор.
/// </summary>
namespace SelleVex.Parameters
{
    #region Класс SharedSettings : работа с файлами настроек приложения
    public static class SharedSettings
    {
        private static SettingsInJson _Current;

        /// <summary>
        /// Извещает о необходимости перечитать настройки
        /// </summary>
        public static event System.EventHandler OnSettingsChanged;

        /// <summary>
        /// Доступ к текущим параметрам (статический класс)
        /// </summary>
        public static SettingsInJson Current
        {
            get
            {
                if (_Current == null) _Current = new SettingsInJson();
                return _Current;
            }
        }

        #region Файлы и папки

        public static string FolderLogs { get; private set; }   // Папка приложения "LOGS"
        public static string FolderTemp { get; private set; }   // Папка приложения "TEMP"
        public static string FolderSend { get; private set; }   // Папка текущей рассылки "TEMP\SEND"
        public static string FolderSendOais { get; private set; }  // Папка для документов по задачам из ТАМ "TEMP\SEND_OAIS"
        public static string FolderExport { get; private set; }   // Папка для данных экспорта настроек шаблонов "EXPORT"
        public static string DictionaryRootFolder { get; private set; } // Папка кэш-файлов (.json) данных для формирования параметров пакета - "Dictionary"

        public static void FillFolders()
        {
            FolderLogs = System.IO.Path.Combine(SharedVariables.ExecutableFolder, "LOGS");
            FolderTemp = System.IO.Path.Combine(SharedVariables.ExecutableFolder, "TEMP");
            FolderSend = System.IO.Path.Combine(SharedVariables.ExecutableFolder, "TEMP", "SEND");
            FolderSendOais = System.IO.Path.Combine(SharedVariables.ExecutableFolder, "TEMP", "SEND_OAIS");
            FolderExport = System.IO.Path.Combine(SharedVariables.ExecutableFolder, "EXPORT");
            DictionaryRootFolder = System.IO.Path.Combine(SharedVariables.ExecutableFolder, "Dictionary"); // Для json файлов
        }
        #endregion

        #region Чтение, запись, работа с файлом

        /// <summary>
        /// Изменились настройки, о них следует известить всех
        /// </summary>
        public static void SettingsChanged()
        {
            OnSettingsChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Читает настройки из файла
        /// Приоритет создания настроек (до первого успеха):
        /// - 1 - из рабочего файла настроек
        /// - 2 - из резервной копии файла настроек
        /// - 3 - значения по умолчанию (если чтение файла завершилось ошибкой)
        /// </summary>
        /// <param name="notify">Функция возможно использующая данные из настроек оповестит об их изменении</param>
        /// <returns>Если настройки прочитаны из файла</returns>
        public static bool ReadFromFile(bool notify = true)
        {
            bool ReadFrom(string path)
            {
                _Current = MyJsonConverter.FromFile<SettingsInJson>(path);
                // Подстраховка - сбой предыдущей версии ИПО при создании файла настроек.
                if (_Current.SedIsGrafApi == DbApi.undefined)
                {
                    _Current.SedIsGrafApi = DbApi.eapi;
                    SaveToFile(false);
                }
                if (notify) SettingsChanged();
                return true;
            }

            try
            {
                if (System.IO.File.Exists(SettingsStorage.FullPathTo_WorkJson))
                    return ReadFrom(SettingsStorage.FullPathTo_WorkJson);
                else if (System.IO.File.Exists(SettingsStorage.FullPathTo_BackJson))
                    return ReadFrom(SettingsStorage.FullPathTo_BackJson);
            }
            catch (AppKillRequestException)
            {
                throw;
            }
            catch (System.Exception)
            {
                try
                {
                    if (System.IO.File.Exists(SettingsStorage.FullPathTo_BackJson))
                        return ReadFrom(SettingsStorage.FullPathTo_BackJson);
                }
                catch (AppKillRequestException)
                {
                    throw;
                }
                catch (System.Exception)
                {
                    // Резервная копия тоже не прочитана - используются значения по умолчанию.
                }
                _Current = new SettingsInJson();
                AskToGraf(false, false);
            }
            return false;
        }

        /// <summary>
        /// Всегда возвращает новые настройки.
        /// Вызван статическими методами из модального диалога, который используется в нескольких приложениях
        /// </summary>
        public static SettingsInJson ReadSettingsDirect()
        {
            SettingsInJson result = null;
            if (System.IO.File.Exists(SettingsStorage.FullPathTo_WorkJson))
            {
                try { result = MyJsonConverter.FromFile<SettingsInJson>(SettingsStorage.FullPathTo_WorkJson); }
                catch (System.Exception) { }
            }
            if (result == null)
            {
                if (System.IO.File.Exists(SettingsStorage.FullPathTo_BackJson))
                {
                    result = MyJsonConverter.FromFile<SettingsInJson>(SettingsStorage.FullPathTo_BackJson);
                }
            }
            return result ?? new SettingsInJson();
        }

        /// <summary>
        /// Сброс к "заводским" настройкам.
        /// </summary>
        public static void ApplyNew()
        {
            _Current = new SettingsInJson();
        }

        /// <summary>
        /// Формирует параметры
        /// </summary>
        public static void AskToGraf(bool save, bool notify)
        {
            if (_Current.SedIsGrafApi == DbApi.undefined)
            {
                var dr = MessageBox.Show(
                    "Для взаимодействия с ИПО используется СЭД \"Электронное ДЕЛО\" версии 24.3 и выше?\r\n\r\n" +
                    "[Да] - СЭД 24.3 и выше\r\n" +
                    "[Нет] - СЭД 22.2 и ниже\r\n" +
                    "[Отмена] - Закрыть ИПО",
                    "Запрос",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question);
                switch (dr)
                {
                    case MessageBoxResult.Yes:
                        _Current.SedIsGrafApi = DbApi.graf;
                        break;
                    case MessageBoxResult.No:
                        _Current.SedIsGrafApi = DbApi.eapi;
                        break;
                    default:
                        throw new AppKillRequestException();
                }
                if (save) SaveToFile(notify);
            }
        }

        /// <summary>
        /// Сохраняет файл в формате json
        /// </summary>
        /// <param name="notify">Если включить оповещения, то функция может вызватьна стороне переключение параметров</param>
        public static void SaveToFile(bool notify = true)
        {
            try
            {
                if (System.IO.File.Exists(SettingsStorage.FullPathTo_WorkJson)) // Это оставил на случай, когда файл проставлен read-only
                    System.IO.File.SetAttributes(SettingsStorage.FullPathTo_WorkJson, System.IO.FileAttributes.Normal);
                MyJsonConverter.ToFile(SettingsStorage.FullPathTo_WorkJson, _Current, true, Formatting.Indented);
                CreateBackup();
                if (notify) SettingsChanged();
            }
            catch (System.Exception exx)
            {
                MessageBox.Show("Не удалось сохранить настройки.\r\n" + exx.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Создание резервной копии файла настроек.
        /// Выступает в роли механизма отката - на случай сбоя приложения
        /// в момент сохранения настроек.
        /// </summary>
        public static void CreateBackup()
        {
            if (AppCommandArgs.DisableBackFile) return; // запрет на создание резервной копии

            try
            {
                if (!System.IO.File.Exists(SettingsStorage.FullPathTo_WorkJson)) return; // Странно, но файла для дубликата создания нет

                if (System.IO.File.Exists(SettingsStorage.FullPathTo_BackJson))
                    System.IO.File.SetAttributes(SettingsStorage.FullPathTo_BackJson, System.IO.FileAttributes.Normal);
                System.IO.File.Copy(SettingsStorage.FullPathTo_WorkJson, SettingsStorage.FullPathTo_BackJson, true);
                if (System.IO.File.Exists(SettingsStorage.FullPathTo_BackJson))
                    System.IO.File.SetAttributes(SettingsStorage.FullPathTo_BackJson, System.IO.FileAttributes.ReadOnly);
            }
            catch
            {
                // Резервную копию сделать не получилось - работа продолжается без нее.
            }
        }
        #endregion
    }
    #endregion


    #region Класс SettingsLogic
    public static class SettingsLogic
    {
        public static string OLD_LICENCE_KEY;
        public static string OLD_LICENCE_DATE;
        public static bool OLD_LICENCE_APPLIED;

        #region Константа с ключом

        private const string CRYPTO_KEZ_KEY = "<RSAKeyValue><Modulus>gAuCbz3le5sLqLRS5wcbhD8md9UnbU+OtCk9kOlySd7SbwNgJY3b570CAAblC30FZ/8JDwf/w85fBfzKY6dUK8xdP10HnxVWe0gWpNglgjR5n8ruCbvRxJ2UBz3tVzryjZurktBnKJaeVE2eeXlK2aDYqZdVQrRlSZ2EnmeG0J0=</Modulus><Exponent>AQAB</Exponent><P>+SmJn48qNO0tt/YGZJxEU94ctapvDNQ9V14c+vaNzbiHUnSb5WvP5K1pKdDnmF7dmtuq1RKhjOmgCzT3ZMCeLw==</P><Q>g48TUtjHQ5vN1OlkCnPr5LJe1cEstgH0SkLEL7PkyZ/xRw2sG2xosOslvWQpLzE+sxo/M6Hd1YmLC4eBbel28w==</Q><DP>jtflcnhdNiKTh1egqqV79qjrxKqFJ9G1qRTngGlBOqOD0R3REmIQuYVBORvu6kfYvCMbeTRJMcPuYP5opnZXOQ==</DP><DQ>T/qRQtJrAZ0cmw1wNjKW/Ce8I7MWnWe+vc6tOlrhAfpsUkfrk5hqZPPvs53Ks9f6SCPyvE7xb7n4f//XHZzLJQ==</DQ><InverseQ>gAZGqfUGII6s8j6t4RgV0BD9zxlbns9n9Gtehn1MsV7s6V04yBDTetUDXUEOfrevph4rCP+Qj5hkRcX1pYPkVA==</InverseQ><D>ZqHTELs6H5MtCzJOaONniN7dRJvTmGh2Z63OrUKQ2ukBHv5DqJZGNz9mRQNBv62cEbl4V1YACcB2pePzjWDns2pW+eAg0RWoGcPEBsuHzUjvnKBTOTai3zOXt2Mk8QK5VDGBS3eGiJUpPQpTXxlmJq4zFXuLHEOooBNEhesF6jk=</D></RSAKeyValue>";

        private const string CRYPTO_PKE_KEY = "<RSAKeyValue><Modulus>gAuCbz3le5sLqLRS5wcbhD8md9UnbU+OtCk9kOlySd7SbwNgJY3b570CAAblC30FZ/8JDwf/w85fBfzKY6dUK8xdP10HnxVWe0gWpNglgjR5n8ruCbvRxJ2UBz3tVzryjZurktBnKJaeVE2eeXlK2aDYqZdVQrRlSZ2EnmeG0J0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        private const int CRYPTO_KEY_SIZE = 1024;

        #endregion

        /// <summary>
        /// Расшифровывает входную строку с лицензионными опциями
        /// </summary>
        /// <param name="inputString">входная строка с лицензионными опциями</param>
        /// <returns>Расшифрованная строка</returns>
        public static string DecryptString(string inputString)
        {
            if (string.IsNullOrEmpty(inputString)) return string.Empty;
            var csp = new System.Security.Cryptography.RSACryptoServiceProvider(CRYPTO_KEY_SIZE);
            csp.FromXmlString(CRYPTO_KEZ_KEY);

            int nLenOfCryptoPortionInBase64 = 172; // длина кусочков, на которые разбивается закодированная в base64 строка - 128 байт (1024 бита) шифроблока
            int numberOfCryptoBlockParts = inputString.Length / nLenOfCryptoPortionInBase64;

            var bytes = new System.Collections.Generic.List<byte>();
            for (var j = 0; j < numberOfCryptoBlockParts; j++)
            {
                var csv = System.Convert.FromBase64String(inputString.Substring(nLenOfCryptoPortionInBase64 * j, nLenOfCryptoPortionInBase64));
                System.Array.Reverse(csv);
                bytes.AddRange(csp.Decrypt(csv, true));
            }
            return System.Text.Encoding.UTF32.GetString(bytes.ToArray());

        }

        /// <summary>
        /// Шифрует входную строку
        /// </summary>
        /// <param name="inputString">входная строка для шифрования</param>
        /// <returns>Зашифрованная строка</returns>
        public static string EncryptString(string inputString)
        {
            if (string.IsNullOrEmpty(inputString)) return string.Empty;
            var csp = new System.Security.Cryptography.RSACryptoServiceProvider(CRYPTO_KEY_SIZE);
            csp.FromXmlString(CRYPTO_PKE_KEY);

            int nSourceLenFitOfCryptoBlock = 128; // размер шифроблока в байтах - 1024 бит
            byte[] bytes = System.Text.Encoding.UTF32.GetBytes(inputString);
            int cryptoBlockSize = nSourceLenFitOfCryptoBlock - 42; // размер блока, удовлетворяющий требованию OAEP - данные должны быть не больше n - 42
            int nTargetOfCryptoBlock = bytes.Length;
            // Определяем количество кусков, используя кол-во байт исходных данных.
            // Если количество байт исходных данных не кратно размеру блока, то добавляется кусок для размещения оставшихся данных
            int numberOfCryptoBlockParts = nTargetOfCryptoBlock / cryptoBlockSize;

            var stringBuilder = new System.Text.StringBuilder();
            for (var j = 0; j <= numberOfCryptoBlockParts; j++)
            {
                // Если входных данных 180 байт, а длина кусочка 86, то получится 3 куска - 86,86,8.
                var length = nTargetOfCryptoBlock - (cryptoBlockSize * j) > cryptoBlockSize ? cryptoBlockSize : nTargetOfCryptoBlock - (cryptoBlockSize * j);

                var data = new byte[length];
                System.Buffer.BlockCopy(bytes, cryptoBlockSize * j, data, 0, length);
                byte[] csv = csp.Encrypt(data, true);
                System.Array.Reverse(csv);
                stringBuilder.Append(System.Convert.ToBase64String(csv));
            }
            return stringBuilder.ToString();
        }
    }
    #endregion
}
