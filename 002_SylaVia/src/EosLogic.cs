/*
 * Wraps the ЕОС.Дело thick client in static helpers. They check whether its COM classes can be
 * created, read the installed client version from the registry and the system version from the
 * database, and query the current user's cards or single records through the shared
 * HeadWrapper.HeadLink session. The ISN lookups build a "Table" criterion, fill a result set and
 * return its first row, or null when the session is missing or nothing matches.
 */
using EApi;
using EOSENVIRONMENTLib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;

namespace SylaVia
{
    /// <summary>
    /// Класс для работы с клиентским приложением ЕОС.Дело.
    /// </summary>
#pragma warning disable CS0612 // Тип или член устарел
#pragma warning disable CS0618 // Тип или член устарел
    [Obsolete("Use IDeloProvider")]
    public static partial class EosLogic
    {
        /// <summary>
        /// Определяет, установлено ли на РС клиентское приложение
        /// поддержки "толстого клиента" системы электронного
        /// документооборота и делопроизводства ЕОС.Дело®.
        /// </summary>
        /// <returns>
        /// Возвращает <b>true</b>, если это так.
        /// </returns>
        public static bool IsDeloInstalled()
        {
            try
            {
                // Creating both COM objects is the test itself: if either class is not registered
                // or cannot be activated, the exception goes to the catch and the method reports
                // false. The created instances are never used.
                Head head = (Head)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("21BDDC4B-55FE-11D1-B41D-0800099D6A49")));
                Notifications notifications = (Notifications)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("6775E4A9-2D59-11D4-8FED-0050BAB081E1")));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Возвращает версию клиента ЕОС.Дело.
        /// </summary>
        /// <returns>
        /// Возвращает строку с версией клиента.
        /// </returns>
        public static string GetFatClientVersion()
        {
            // A missing key or missing Version value yields null instead of an exception, because
            // of the null-conditional calls.
            using (RegistryKey deloKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\\EOS\\DELO"))
                return deloKey?.GetValue("Version")?.ToString();
        }

        internal static string GetSysVersion()
        {
            // Convert.ToString turns a null or DBNull scalar into an empty string, so callers get
            // text rather than null.
            return Convert.ToString(SqlQueries.ExecuteScalar("SELECT SYS_VERSION FROM DELO_OWNER", nameof(GetSysVersion)));
        }

        /// <summary>
        /// Возвращает главную карточку текущего пользователя.
        /// </summary>
        /// <returns>
        /// Возвращает объект CardModel.
        /// </returns>
        internal static CardModel GetMainCard()
        {
            // Returns the first card marked Main whose CardIndex is a CardIndex, or null if no
            // card qualifies.
            foreach (dynamic dynamicCard in HeadWrapper.HeadLink.UserInfo.Card)
            {
                UserCard userCard = (UserCard)dynamicCard;
                if (Convert.ToBoolean(userCard.Main) && userCard.CardIndex is CardIndex cardIndex)
                    return new CardModel(cardIndex, true);
            }
            return null;
        }

        /// <summary>
        /// Возвращает список карточек, для которых у пользователя есть все перечисленные права.
        /// </summary>
        /// <param name="rights">Требуемые права.</param>
        /// <returns>Возвращает объект List\CardModel\.</returns>
        public static List<CardModel> GetCardList(params CardPermission[] rights)
        {
            List<CardModel> cards = [];
            foreach (dynamic dynamicCard in HeadWrapper.HeadLink.UserInfo.Card)
            {
                UserCard userCard = dynamicCard;
                bool allRights = true;
                foreach (CardPermission rightName in rights)
                {
                    // Each permission's enum name is used as the indexer key on the card. A single
                    // false value excludes the card, and with no rights passed every card is
                    // returned.
                    if (!Convert.ToBoolean(userCard[rightName.ToString()]))
                        allRights = false;
                }
                if (allRights)
                    cards.Add(new CardModel(userCard.CardIndex, Convert.ToBoolean(userCard.Main)));
            }
            return cards;
        }

        public static dynamic GetRc(int isn)
        {
            if (HeadWrapper.HeadLink == null) return null;
            ResultSet result = HeadWrapper.HeadLink.GetResultSet();
            result.Source = HeadWrapper.HeadLink.GetCriterion("Table");
            // The ISN is passed as text, and only the first row of the filled result is returned.
            result.Source.SetParameters("Rc.ISN", isn.ToString());
            result.Fill();
            if (result.Count == 0) return null;
            return result[0];
        }

        public static Resolution GetResolution(int isn)
        {
            if (HeadWrapper.HeadLink == null) return null;
            ResultSet result = HeadWrapper.HeadLink.GetResultSet();
            result.Source = HeadWrapper.HeadLink.GetCriterion("Table");
            // Setting the Result parameter to "Resol" before filtering by Resolution.ISN is the
            // only difference from GetRc's query.
            result.Source.Params["Result"] = "Resol";
            result.Source.SetParameters("Resolution.ISN", isn.ToString());
            result.Fill();
            if (result.Count == 0) return null;
            return result[0];
        }
    }
#pragma warning restore CS0618 // Тип или член устарел
#pragma warning restore CS0612 // Тип или член устарел
}
