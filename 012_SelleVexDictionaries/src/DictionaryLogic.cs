/*
 * Holds the process-wide dictionary lists in static fields and fills them either from the
 * reference service or from the JSON files kept by DictionaryHelper. Each Download_ method fetches
 * the data and saves it to disk before deserializing it. Each Read_ method loads the saved file at
 * startup, clearing its IsLoaded flag first and logging failures instead of throwing. The
 * AbstractDictionary subclasses read these lists through the public properties, and loading a new
 * organizations list also clears the caches in DictionaryOrganization. The two lookup helpers at
 * the end scan the lists in order.
 */
using SelleVex.jalneLio;
using Newtonsoft.Json;
using SelleVex.MelviliaDatabase;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.IO;
using SelleVex.Extensions;
using GarbeVio;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using SelleVex.Loggers;

namespace SelleVex.Dictionaries
{
    public static class DictionaryLogic
    {

        #region [ Static... ]
        /// <summary>
        /// Set by ReadFromLocalStore and true only when document types, file types, organizations
        /// and procedures all loaded; the short-name list is not part of the check.
        /// </summary>
        public static bool SuccessLastLoad;

        // Список видов документов
        [Obsolete("memfix")]
        internal static List<DocumentType> ncesDocKindList = new List<DocumentType>();
        /// <summary>
        /// These properties return whatever list object the field holds now. The Download_ and
        /// Read_ methods assign new lists (and refresh the dictionary singletons' ElementList), so
        /// any other caller that kept an earlier reference still sees the old contents.
        /// </summary>
        public static List<DocumentType> NcesDocKindList => ncesDocKindList;

        public static bool IsLoaded_DocTypes { get; private set; } = false;


        public static string DocKindDictionaryDate { get; private set; } = "";

        // Список расширений
        [Obsolete("memfix")]
        private static List<FileType> ncesFileTypeList = new List<FileType>();
        public static List<FileType> NcesFileTypeList => ncesFileTypeList;

        public static bool IsLoaded_FileTypes { get; private set; } = false;

        public static string FileTypeDictionaryDate { get; private set; } = "";

        // Список организаций
        [Obsolete("memfix")]
        internal static List<Subscriber> ncesOrganizationsList = new List<Subscriber>();
        public static List<Subscriber> NcesOrganizationsList => ncesOrganizationsList;

        /// <summary>
        /// Kept apart from the list's Count; the organization lookups treat zero here as nothing
        /// loaded and return early.
        /// </summary>
        public static int NcesOrganizationsListCount;

        public static bool IsLoaded_Organizations { get; private set; } = false;

        public static string OrgDictionaryDate { get; private set; } = "";

        // Список АП
        [Obsolete("memfix")]
        private static List<AdministrativeProcedure> ncesAPList = new List<AdministrativeProcedure>();
        public static List<AdministrativeProcedure> NcesAPList => ncesAPList;

        // Список коротких имен (Приказ 242)
        [Obsolete("memfix")]
        private static List<ShortAP> ncesShortAPList = new List<ShortAP>();
        public static IEnumerable<ShortAP> NcesShortAPList => ncesShortAPList;

        public static bool IsLoaded_Usvc { get; private set; } = false;

        public static string ApDictionaryDate { get; private set; } = "";
        #endregion

        #region [ Вспомогательные методы чтения словарей ]

        /// <summary>
        /// Settings are fetched under this method's own name and passed to the request. A null
        /// response returns false and leaves the list, flag and date unchanged. On success the JSON
        /// is saved before it is deserialized, so if deserialization throws, the new file is
        /// already on disk and the exception reaches the caller.
        /// </summary>
        public static bool Download_DocTypes()
        {
            StoredSettings ss = OpsInDb.Main.GetSS("Download_DocTypes");
            string jsonData;
            string filePath;
            string ignored1, ignored2;
            jsonData = HttpContext.SendRequest(RequestType.GetDocTypeDictionary, new Dictionary<RequestBuilderParameterType, string>(), ss, out ignored1, out ignored2);
            if (jsonData == null)
                return false;
            else
            {
                DictionaryHelper.Save(DictionaryTypeKind.DocTypes, ref jsonData, out filePath);
                ncesDocKindList = JsonConvert.DeserializeObject<List<DocumentType>>(jsonData);
                DictionaryDocumentKind.Instance.UpdateElementList();
                IsLoaded_DocTypes = true;
                DocKindDictionaryDate = "От " + (FileExtensions.GetFileChangeDateAsString(filePath));
                return true;
            }
        }


        /// <summary>
        /// Same steps as Download_DocTypes, applied to the file-type list and its file.
        /// </summary>
        public static bool Download_FileTypes()
        {
            StoredSettings ss = OpsInDb.Main.GetSS("Download_FileTypes");
            string jsonData;
            string filePath;
            string ignored1, ignored2;
            jsonData = HttpContext.SendRequest(RequestType.GetFileTypeDictionary, new Dictionary<RequestBuilderParameterType, string>(), ss, out ignored1, out ignored2);
            if (jsonData == null)
                return false;
            else
            {
                DictionaryHelper.Save(DictionaryTypeKind.FileTypes, ref jsonData, out filePath);
                ncesFileTypeList = JsonConvert.DeserializeObject<List<FileType>>(jsonData);
                DictionaryFileType.Instance.UpdateElementList();
                IsLoaded_FileTypes = true;
                FileTypeDictionaryDate = "От " + (FileExtensions.GetFileChangeDateAsString(filePath));
                return true;
            }
        }

        /// <summary>
        /// The paging download writes to a .temp file beside the target. The old dictionary is
        /// replaced only if that file appears, so a failed download keeps the previous file and
        /// list.
        /// </summary>
        public async static Task<bool> Download_UsvcAsync()
        {
            string dictFilePath = DictionaryHelper.GetFullPath(DictionaryTypeKind.UsvcService);
            string tempFilePath = dictFilePath + ".temp";
            Directory.CreateDirectory(DictionaryHelper.GetDictionaryFolder());

            await DictonariesDownloader.Download_UsvcPaging(tempFilePath);
            if (!File.Exists(tempFilePath))
                return false;
            // File.Delete does not throw for a missing file, and File.Move fails if the
            // destination exists, so the old file is removed first; this also lets the first
            // download work.
            File.Delete(dictFilePath);
            File.Move(tempFilePath, dictFilePath);

            string jsonContent = File.ReadAllText(dictFilePath);
            ncesAPList = JsonConvert.DeserializeObject<List<AdministrativeProcedure>>(jsonContent);
            IsLoaded_Usvc = true;

            ApDictionaryDate = "От " + (FileExtensions.GetFileChangeDateAsString(dictFilePath));
            return true;
        }

        /// <summary>
        /// Uses the same temp-file replacement as Download_UsvcAsync, with a cancellation source
        /// passed to the paging download. The saved file is then streamed twice, so the whole array
        /// is never held as one string.
        /// </summary>
        public async static Task<bool> Download_OrgsAsync(CancellationTokenSource token)
        {
            string dictFilePath = DictionaryHelper.GetFullPath(DictionaryTypeKind.Organizations);
            string tempFilePath = dictFilePath + ".temp";
            Directory.CreateDirectory(DictionaryHelper.GetDictionaryFolder());

            await DictonariesDownloader.Download_OrganizationsPaging(tempFilePath, token);
            if (!File.Exists(tempFilePath))
                return false;
            File.Delete(dictFilePath);
            File.Move(tempFilePath, dictFilePath);

            try
            {
                JsonSerializer serializer = new JsonSerializer();

                using (StreamReader sr = new StreamReader(File.OpenRead(dictFilePath)))
                {
                    // The first pass counts every StartObject token at any depth and uses that
                    // count as the list capacity and as NcesOrganizationsListCount. For example,
                    // two entries that each hold one nested object give 4.
                    int itemsCount = 0;
                    using (JsonTextReader jtr = new JsonTextReader(sr))
                    {
                        while (jtr.Read())
                            if (jtr.TokenType == JsonToken.StartObject)
                                itemsCount += 1;
                    }

                    ncesOrganizationsList = new List<Subscriber>(itemsCount);
                    NcesOrganizationsListCount = itemsCount;
                    sr.Close();
                }

                using (StreamReader sr = new StreamReader(File.OpenRead(dictFilePath)))
                {
                    using (JsonTextReader jtr = new JsonTextReader(sr))
                    {
                        while (jtr.Read())
                        {
                            // When the reader stops at the start of an object, Deserialize
                            // consumes that whole object, nested ones included, so only the outer
                            // entries are added.
                            if (jtr.TokenType == JsonToken.StartObject)
                            {
                                var result = serializer.Deserialize<Subscriber>(jtr);
                                ncesOrganizationsList.Add(result);
                            }
                        }
                        jtr.Close();
                    }
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and rethrown, so the loaded flag,
                // date and caches are not updated.
                WriteToDictLog(ex);
                throw;
            }
            IsLoaded_Organizations = true;
            OrgDictionaryDate = "От " + (FileExtensions.GetFileChangeDateAsString(dictFilePath));
            // The caches hold results from the previous list, so they are cleared once the new
            // list is in place; reading Instance creates the singleton if it does not exist yet.
            AbstractDictionary<DictionaryOrganization, Subscriber>.Instance.ClearAllCache();
            DictionaryOrganization.Instance.UpdateElementList();
            return true;
        }
        #endregion

        #region [ PUBLIC ]

        // Чтение с последующим определением загруженных словарей
        public static void ReadFromLocalStore()
        {
            // Reset first so the flag reads false while the reads run. Each Read_ catches its own
            // errors, so a missing file only leaves its own flag false.
            SuccessLastLoad = false;
            Read_DocTypes();
            Read_FileTypes();
            Read_Orgs();
            Read_Usvc();
            Read_ShortAP();

            SuccessLastLoad = (IsLoaded_DocTypes && IsLoaded_FileTypes && IsLoaded_Organizations && IsLoaded_Usvc);
        }


        // Чтение сохраненных в файле словарей в соответствующие списки 
        public static void Read_DocTypes()
        {
            // Cleared first so that a missing, empty or unreadable file reports not loaded, while
            // the list already held stays as it was.
            IsLoaded_DocTypes = false;
            try
            {
                string jsonData = null;
                string filePath;
                DictionaryHelper.Read(DictionaryTypeKind.DocTypes, ref jsonData, out filePath);
                if (!string.IsNullOrEmpty(jsonData))
                {
                    ncesDocKindList = JsonConvert.DeserializeObject<List<DocumentType>>(jsonData);
                    DictionaryDocumentKind.Instance.UpdateElementList();
                    IsLoaded_DocTypes = true;
                    DocKindDictionaryDate = "От " + (FileExtensions.GetFileChangeDateAsString(filePath));
                }
            }
            catch (Exception ex)
            {
                WriteToDictLog(ex);
            }
        }


        /// <summary>
        /// Same pattern as Read_DocTypes, applied to file types.
        /// </summary>
        public static void Read_FileTypes()
        {
            IsLoaded_FileTypes = false;
            try
            {
                string jsonData = null;
                string filePath;
                DictionaryHelper.Read(DictionaryTypeKind.FileTypes, ref jsonData, out filePath);
                if (!string.IsNullOrEmpty(jsonData))
                {
                    ncesFileTypeList = JsonConvert.DeserializeObject<List<FileType>>(jsonData);
                    DictionaryFileType.Instance.UpdateElementList();
                    IsLoaded_FileTypes = true;
                    FileTypeDictionaryDate = "От " + (FileExtensions.GetFileChangeDateAsString(filePath));
                }
            }
            catch (Exception ex)
            {
                WriteToDictLog(ex);
            }
        }





        /// <summary>
        /// Streams the organizations file object by object, like the second pass of
        /// Download_OrgsAsync, into a new list that replaces the one held, and then sets
        /// NcesOrganizationsListCount from its Count. If no file exists, GetFilePath leaves the
        /// path empty, the open fails, and the catch logs it with the flag still false.
        /// </summary>
        public static void Read_Orgs()
        {
            IsLoaded_Organizations = false;
            try
            {
                string filePath;
                DictionaryHelper.GetFilePath(DictionaryTypeKind.Organizations, out filePath);
                JsonSerializer serializer = new JsonSerializer();
                List<Subscriber> list = new List<Subscriber>();
                using (StreamReader sr = new StreamReader(File.OpenRead(filePath)))
                {
                    using (JsonTextReader jtr = new JsonTextReader(sr))
                    {
                        while (jtr.Read())
                        {
                            if (jtr.TokenType == JsonToken.StartObject)
                            {
                                var result = serializer.Deserialize<Subscriber>(jtr);
                                list.Add(result);
                            }
                        }
                        jtr.Close();
                    }
                    sr.Close();
                }

                ncesOrganizationsList = list;
                DictionaryOrganization.Instance.UpdateElementList();
                NcesOrganizationsListCount = ncesOrganizationsList.Count;
                IsLoaded_Organizations = true;
                OrgDictionaryDate = "От " + (FileExtensions.GetFileChangeDateAsString(filePath));
            }
            catch (Exception ex)
            {
                WriteToDictLog(ex);
            }
        }

        //Загрузка списка АП
        public static void Read_Usvc()
        {
            IsLoaded_Usvc = false;
            try
            {
                string jsonData = null;
                string filePath;
                DictionaryHelper.Read(DictionaryTypeKind.UsvcService, ref jsonData, out filePath);
                if (!string.IsNullOrEmpty(jsonData))
                {
                    ncesAPList = JsonConvert.DeserializeObject<List<AdministrativeProcedure>>(jsonData);
                    IsLoaded_Usvc = true;
                    ApDictionaryDate = "От " + (FileExtensions.GetFileChangeDateAsString(filePath));
                }
            }
            catch (Exception ex)
            {
                WriteToDictLog(ex);
            }
        }

        //Загрузка списка коротких имен
        public static void Read_ShortAP()
        {
            // Unlike the other reads, this keeps no loaded flag or date, and a failure keeps the
            // previous short-name list.
            try
            {
                string jsonData = null;
                string filePath;
                DictionaryHelper.Read(DictionaryTypeKind.AP_ShortName, ref jsonData, out filePath);
                if (!string.IsNullOrEmpty(jsonData))
                {
                    ncesShortAPList = JsonConvert.DeserializeObject<List<ShortAP>>(jsonData);
                }
            }
            catch (Exception ex)
            {
                WriteToDictLog(ex);
            }
        }

        #region Logging to dict.log
        /// <summary>
        /// CallerMemberName supplies the calling method's name, so a log line reads, for example,
        /// "Read_Orgs: " followed by the exception message.
        /// </summary>
        private static void WriteToDictLog(Exception ex, [CallerMemberName]string callerMemberName = "")
        {
            DictionaryLogger.Instance.Write(callerMemberName + ": " + ex.Message, nameof(WriteToDictLog));
        }
        #endregion

        /// <summary>
        /// Returns the organization id of the first entry whose smdoCode matches org ignoring case.
        /// It returns null when org is empty, nothing matches or the entry has no organization.
        /// Unlike DictionaryOrganization, it does not require IsReal.
        /// </summary>
        public static string FindIdAbonentByOrg(string org)
        {
            if (string.IsNullOrEmpty(org))
                return null;
            if (DictionaryLogic.ncesOrganizationsList == null)
                return null;
            var result = ncesOrganizationsList.FirstOrDefault(x => x.smdoCode != null && x.smdoCode.EqualsIgnoreCase(org));
            return result?.organization?.id;
        }

        //Проверка наличия в справочнике видов документов, значения.
        public static bool IsDocKindExist(string name)
        {
            // True when any document type's name equals name ignoring case; empty input gives
            // false.
            if (string.IsNullOrEmpty(name))
                return false;

            if (DictionaryLogic.ncesDocKindList == null)
                return false;

            var result = ncesDocKindList.FirstOrDefault(x => x.name != null && x.name.EqualsIgnoreCase(name));
            return result != null;
        }
        #endregion
    }
}
