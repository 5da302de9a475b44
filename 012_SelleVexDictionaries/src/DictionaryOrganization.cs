/*
 * Answers exchange-code lookups against the shared organizations list, counting only entries
 * marked IsReal. Each public lookup has its own case-insensitive cache, and
 * DictionaryLogic.Download_OrgsAsync calls ClearAllCache after replacing the list.
 * GetElementBySmdoCode and GetLocalizedName return null without touching the list or caches when
 * NcesOrganizationsListCount is zero or the code is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarbeVio;
using SelleVex.Loggers;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using Newtonsoft.Json;

namespace SelleVex.Dictionaries
{
    /// <summary>
    /// Справочник организаций
    /// </summary>
    public sealed class DictionaryOrganization : AbstractDictionary<DictionaryOrganization, Subscriber>
    {
        [Obsolete("memfix")]
        public Dictionary<string, string> LocalizedNameCache;

        [Obsolete("memfix")]
        public Dictionary<string, Subscriber> SubscriberCache;

        [Obsolete("memfix")]

        public Dictionary<string, bool> OrgExistsCache;
        /// <summary>
        /// All three caches ignore case, like the list searches, so "ab1" and "AB1" share one
        /// entry.
        /// </summary>
        public DictionaryOrganization()
        {
            LocalizedNameCache = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            SubscriberCache = new Dictionary<string, Subscriber>(System.StringComparer.OrdinalIgnoreCase);
            OrgExistsCache = new Dictionary<string, bool>(System.StringComparer.OrdinalIgnoreCase);
        }

        #region Перегрузки
        /// <summary>
        /// Returns the DictionaryLogic list; ElementList is taken again each time DictionaryLogic
        /// loads a new list.
        /// </summary>
        protected override IEnumerable<Subscriber> GetElementList()
        {
            return DictionaryLogic.NcesOrganizationsList;
        }
        #endregion

#if SOAP_DICTIONARIES // старая загрузка через SOAP-сервис справочников: прокси WebReference в репозитории нет, вне сборки (README)
        #region Загрузка словаря
        public void DownloadDictionary()
        {
            this.DownloadDictionary("bd3141f9-aed3-4f62-a74c-8a093a0b2ba9", "Organization");
        }
        #endregion
#endif

        /// <summary>
        /// Получение организации по СМДО-коду
        /// </summary>
        /// <param name="smdoCode">Ключ для поиска</param>
        /// <returns></returns>
        public Subscriber GetElementBySmdoCode(string smdoCode)
        {
            // Only hits are cached, so a code with no real organization is searched again on each
            // call.
            Subscriber result = null;
            if (DictionaryLogic.NcesOrganizationsListCount == 0 || string.IsNullOrEmpty(smdoCode))
                return result;
            if (SubscriberCache.ContainsKey(smdoCode))
            {
                result = SubscriberCache[smdoCode];
            }
            else
            {
                result = FindRealSubscriber(smdoCode);
                if (result != null)
                {
                    try
                    {
                        // If Add throws, for example because the key is already present, the
                        // exception is ignored and the found result is still returned.
                        SubscriberCache.Add(smdoCode, result);
                    }
                    catch { }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first entry whose code matches ignoring case and whose IsReal is true;
        /// entries with an empty code never match.
        /// </summary>
        private static Subscriber FindRealSubscriber(string smdoCode)
        {
            return DictionaryLogic.NcesOrganizationsList.FirstOrDefault(
                x => !string.IsNullOrEmpty(x.smdoCode) && x.smdoCode.Equals(smdoCode, System.StringComparison.OrdinalIgnoreCase)
                && x.IsReal == true);
        }

        /// <summary>
        /// Returns the FullName of the real organization with this code and, like
        /// GetElementBySmdoCode, caches only hits.
        /// </summary>
        public string GetLocalizedName(string smdoCode)
        {
            if (DictionaryLogic.NcesOrganizationsListCount == 0 || string.IsNullOrEmpty(smdoCode))
                return null;

            string result;
            if (LocalizedNameCache.TryGetValue(smdoCode, out result))
                return result;

            Subscriber org = DictionaryLogic.ncesOrganizationsList.FirstOrDefault(x => !string.IsNullOrEmpty(x.smdoCode) && x.smdoCode.Equals(smdoCode, System.StringComparison.OrdinalIgnoreCase)
                && x.IsReal == true);

            if (org != null)
            {
                LocalizedNameCache.Add(smdoCode, org.FullName);
                return org.FullName;
            }
            else
                return null;
        }

        /// <summary>
        /// Has no empty-input or zero-count guard, and it caches misses as false. A code checked
        /// before a list is loaded therefore stays false until ClearAllCache runs.
        /// </summary>
        public bool IsOrgExists(string smdoCode)
        {
            bool result;
            if (OrgExistsCache.ContainsKey(smdoCode))
            {
                result = OrgExistsCache[smdoCode];
            }
            else
            {
                bool toAdd = DictionaryLogic.NcesOrganizationsList.Any(x => !string.IsNullOrEmpty(x.smdoCode) && x.smdoCode.Equals(smdoCode, System.StringComparison.OrdinalIgnoreCase)
                && x.IsReal == true);
                OrgExistsCache.Add(smdoCode, toAdd);
                result = toAdd;
            }
            return result;
        }

        /// <summary>
        /// Called by Download_OrgsAsync once the new list is loaded, so lookups do not return
        /// results from the old list.
        /// </summary>
        public void ClearAllCache()
        {
            this.LocalizedNameCache.Clear();
            this.SubscriberCache.Clear();
            this.OrgExistsCache.Clear();
        }
    }
}
