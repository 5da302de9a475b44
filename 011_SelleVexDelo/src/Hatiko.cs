using SylaVia;
using GarbeVio;
using System;
using System.Threading.Tasks;

namespace SelleVex.Delo
{
    public static class Hatiko
    {
        private static bool _initialized;
        private static DeloApiKind _ApiKind;
        private static IDeloProvider _CurrentProvider;

        public static DeloApiKind ApiKind => _ApiKind;
        public static IDeloProvider CurrentProvider => _CurrentProvider;

        public static void Init(DeloApiKind api)
        {
            if (!_initialized)
            {
                Loggers.TraceLogger.Instance.Write("Инициализация провайдера СЭД ДЕЛО...");
                _ApiKind = api;
                _CurrentProvider = DeloProviderMgr.GetProvider(ApiKind, AppTag.SELLEVEX);
                _initialized = true;
                Loggers.TraceLogger.Instance.Write("ОК");
            }
        }

        public static async Task CheckConnectionAsync(
            bool useIni, string srv, string db, string usr, string pwd)
        {
            Loggers.TraceLogger.Instance.Write("LoginAsync...");
            if (ApiKind == DeloApiKind.EAPI)
            {
                await CurrentProvider.LoginAsync(useIni.ToString(), srv, db, usr, pwd);

                string query = "SELECT count(ISN_AR_DESCRIPT) FROM AR_DESCRIPT WHERE UPPER(API_NAME)='" + ArNames.SMDO_DOCPARENT.ToUpper() + "'";
                int cnt = await CurrentProvider.ExecuteScalarAsync<int>(query);
                SelleVex.Parameters.SharedVariables.HasSmdoDocPar = (cnt > 0);
            }
            else
            {
                // графы...
                try
                {
                    await CurrentProvider.LoginAsync(srv, usr, pwd);
                    await ArNames.FindSmdoDocParentInGraf();

                    // 2023-06-09 Smdo_docParent может быть только реквизитом типа "С групповым списком"
                    // Проверку на наличие см. выше в ArNames
                    SelleVex.Parameters.SharedVariables.HasSmdoDocPar = !string.IsNullOrEmpty(ArNames.SMDO_DOCPARENT);
                }
                catch (Exception ex)
                {
                    string msg = "Ошибка при подключении к БД СЭД: " + ex.GetRootMessage();
                    throw new Exception(msg);
                }
            }
            if (!SelleVex.Parameters.SharedVariables.HasSmdoDocPar)
                GarbeVio.EdMessageBox.ShowWarning("Проверьте наличие доп. реквизита SMDO_DOCPARENT в БД СЭД.", "Внимание");

            Loggers.TraceLogger.Instance.Write("LoginAsync OK");

            Loggers.TraceLogger.Instance.Write("ReloadSettingsInternalAsync...");
            await ReloadSettingsInternalAsync();
            Loggers.TraceLogger.Instance.Write("ReloadSettingsInternalAsync OK");

            
            // 2024-09-05 Проверим соответствие версии БД
            try
            {
                Loggers.TraceLogger.Instance.Write("CheckVersions...");
                CurrentProvider.CheckVersions();
                Loggers.TraceLogger.Instance.Write("CheckVersions OK");
            }
            catch (Exception ex)
            {
                SelleVex.UI.MessageBox.DialogFactory.ShowMessage(ex.Message,
                       SelleVex.UI.MessageBox.MelviliaMsgBoxFlags.Error);
            }
            SelleVex.Parameters.SharedVariables.IsSedDbVerGreatThan15_3 = BaseProvider.IsDBVerIsGreaterThan15_3(CurrentProvider.DB_VERSION);

        }

        public static async Task SimpleCheckConnectionAsync(
            bool isGraf, bool useIni, string srv, string db, string usr, string pwd)
        {
            Loggers.TraceLogger.Instance.Write("LoginAsync...");

            if (isGraf)
                await DeloProviderMgr.SimpleCheckGraf(srv, usr, pwd);
            else
                await DeloProviderMgr.SimpleCheckEapi(useIni, srv, db, usr, pwd);

        }

        private static async Task ReloadSettingsInternalAsync()
        {
            // Loading DELIVERY KINDS
            if (string.IsNullOrEmpty(SelleVex.Parameters.SharedSettings.Current.DeliveryKindName)) return;

            {
                CurrentProvider.SortDocGroupsBySedWeight = SelleVex.Parameters.SharedSettings.Current.UseSedSortForDocGroup;
            }

            // Определим ISN
            if (ApiKind == DeloApiKind.EAPI)
                SelleVex.Parameters.SharedSettings.Current.DeliveryKindIsn = await CurrentProvider.ExecuteScalarAsync<int>(
                    $"SELECT ISN_LCLASSIF FROM DELIVERY_CL WHERE UPPER(CLASSIF_NAME)='{EscapeSql(SelleVex.Parameters.SharedSettings.Current.DeliveryKindName.ToUpper())}'");
            else
                SelleVex.Parameters.SharedSettings.Current.DeliveryKindIsn = await CurrentProvider.ExecuteScalarAsync<int>(
                    $"{{deliveryClsPg(filter:{{classifName:{{equal:{{value:\"{EscapeGql(SelleVex.Parameters.SharedSettings.Current.DeliveryKindName)}\"}}}}}}){{items{{isnLclassif}}}}}}");
        }

        private static string EscapeSql(string value)
        {
            return value.Replace("'", "''");
        }

        private static string EscapeGql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
