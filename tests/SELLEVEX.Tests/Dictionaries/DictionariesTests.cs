using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SelleVex.Dictionaries;
using SelleVex.jalneLio;
using SelleVex.Parameters;
using SELLEVEX.Tests.Router;
using Xunit;

namespace SELLEVEX.Tests.Dictionaries
{
    [Collection("SharedSettings")]
    public class DictionariesTests
    {
        private static void NewWorkDir()
        {
            TestRouter.PrepareSettings();
            SettingsStorage.SetWorkDir(Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N")));
        }

        private static int CountIn(string dataFile) =>
            JsonConvert.DeserializeObject<List<object>>(File.ReadAllText(Path.Combine(TestRouter.DataFolder, dataFile))).Count;

        [Fact]
        public async Task AllFourDownloaded_IntoLocalStore_ReadBack()
        {
            NewWorkDir();
            var fileTypes = DictionaryFileType.Instance; // одиночка создана до загрузки

            Assert.True(DictionaryLogic.Download_DocTypes());
            Assert.True(DictionaryLogic.Download_FileTypes());
            Assert.True(await DictionaryLogic.Download_UsvcAsync());
            Assert.True(await DictionaryLogic.Download_OrgsAsync(new CancellationTokenSource()));
            // одиночка справочника видит новый список
            Assert.Same(DictionaryLogic.NcesFileTypeList, fileTypes.ElementList);
            Assert.True(fileTypes.CheckExtension(".pdf"));
            Assert.Contains(".PDF", fileTypes.Extensions);

            DictionaryLogic.ReadFromLocalStore();
            Assert.True(DictionaryLogic.SuccessLastLoad);
            Assert.Equal(CountIn("doc_types.json"), DictionaryLogic.NcesDocKindList.Count);
            Assert.Equal(CountIn("file_types.json"), DictionaryLogic.NcesFileTypeList.Count);
            Assert.Equal(CountIn("ap_smdo.json"), DictionaryLogic.NcesAPList.Count); // больше одной страницы по 10
            Assert.Equal(CountIn("subscribers.json"), DictionaryLogic.NcesOrganizationsList.Count);
            Assert.True(DictionaryLogic.IsDocKindExist("Письмо"));
            Assert.Equal("ORG1", DictionaryLogic.FindIdAbonentByOrg("org-0001"));
            Assert.Equal("AP-0002", DictionaryIDAdminProc.Instance.GetElementBySmdoCode("ap-0002").SmdoCode);
            Assert.True(File.Exists(DictionaryHelper.GetFullPath(DictionaryTypeKind.Organizations)));
        }
    
        private static object Subscriber(string id, string code, string status, string start, string end, string updated) => new
        {
            id, smdoCode = code, status, startDate = start, endDate = end, updatedOn = updated,
            subscriberStatus = status == "A" ? "Active" : "Inactive", organization = new { id = "O-" + id },
        };

        [Fact]
        public async Task Subscribers_DownloadedPageByPage_OneRealRecordPerCode()
        {
            NewWorkDir();
            var list = Enumerable.Range(1, 245).Select(i => Subscriber("f" + i, $"F-{i:0000}", "A", "2020-01-01", "2099-01-01", "2020-01-01")).ToList();
            list.Add(Subscriber("c1", "R-CLOSED", "C", "2010-01-01", "2015-01-01", "2024-01-01"));
            list.Add(Subscriber("c2", "R-CLOSED", "A", "2015-01-01", "2099-01-01", "2016-01-01"));
            list.Add(Subscriber("n1", "R-NOW", "A", "2015-01-01", "2019-01-01", "2024-01-01"));
            list.Add(Subscriber("n2", "R-NOW", "A", "2020-01-01", "2099-01-01", "2021-01-01"));
            list.Add(Subscriber("l1", "R-LAST", "A", "2010-01-01", "2012-01-01", "2019-01-01"));
            list.Add(Subscriber("l2", "R-LAST", "A", "2012-01-01", "2014-01-01", "2018-01-01"));
            list.Add(Subscriber("d1", "R-NEW", "D", "2020-01-01", "2099-01-01", "2024-01-01"));
            string file = Path.Combine(TestRouter.DataFolder, "subscribers.json");
            string original = File.ReadAllText(file);
            File.WriteAllText(file, JsonConvert.SerializeObject(list));
            try
            {
                Assert.True(await DictionaryLogic.Download_OrgsAsync(new CancellationTokenSource()));
            }
            finally
            {
                File.WriteAllText(file, original);
            }

            Assert.Equal(252, DictionaryLogic.NcesOrganizationsList.Count); // три страницы по 100
            var orgs = DictionaryOrganization.Instance;
            Assert.Equal("c2", orgs.GetElementBySmdoCode("r-closed").id);
            Assert.Equal(AbonentStatus.CLOSED, DictionaryLogic.NcesOrganizationsList.Single(x => x.id == "c1").AbonentStatus);
            Assert.Equal("n2", orgs.GetElementBySmdoCode("R-NOW").id);
            Assert.Equal("l1", orgs.GetElementBySmdoCode("R-LAST").id);
            Assert.Null(orgs.GetElementBySmdoCode("R-NEW"));
            Assert.Equal(248, DictionaryLogic.NcesOrganizationsList.Count(x => x.IsReal == true));
        }
    }
}
