using SylaVia;
using SelleVex.Delo;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// Сведения РК СЭД для зоны расширения пакета СОБР
    /// </summary>
    public static class DataExtractorSO
    {
        /// <summary>
        /// Номер дела (по номенклатуре), в которое списана РК; null - РК не списана в дело
        /// </summary>
        public static async Task<string> GetCaseNumV2Async(int isn)
        {
            if (Hatiko.ApiKind == DeloApiKind.EAPI)
                return await WebUserSqlExecutor.ExecuteScalarAsync<string>(
                    "SELECT NOMENKL_CL.NOM_NUMBER FROM DOC_RC JOIN NOMENKL_CL ON DOC_RC.ISN_NOMENC = NOMENKL_CL.ISN_LCLASSIF WHERE DOC_RC.ISN_DOC = ?", isn);

            var isnNomenc = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>("{getDocRc(isnDoc:" + isn + "){isnNomenc}}");
            if (string.IsNullOrEmpty(isnNomenc))
                return null;
            return await Hatiko.CurrentProvider.ExecuteScalarAsync<string>("{nomenklClsPg(filter:{isnLclassif:{equal:{value:" + isnNomenc + "}}}){items{nomNumber}}}");
        }
    }
}
