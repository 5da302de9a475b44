using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelleVex.Delo;
using SelleVex.Dictionaries;
using SelleVex.FormatSmdo;
using SelleVex.Parameters;
using SELLEVEX.Tests.Delo;
using SylaVia;
using VellaDor;
using VellaDor.CryptAPI.Avest;
using Xunit;

namespace SELLEVEX.Tests.FormatSmdo
{
    /// <summary>
    /// Файлы исходящего пакета из РК СЭД (стенд-ин Graf через Hatiko). Параметры пакета (DocOut, Addressee)
    /// наследуют модель представления с полем WPF и под Mono не загружаются, поэтому шаги OutPackageCreator,
    /// которым они не нужны, вызываются напрямую
    /// </summary>
    [Collection("SharedSettings")]
    public class OutgoingPackageTests
    {
        private static T Call<T>(string name, params object[] args) =>
            (T)typeof(OutPackageCreator).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public async Task FileWithOfficialSignature_FromSedCard_ToRouterJsonAndBack()
        {
            SettingsStorage.SetWorkDir(Path.Combine(Path.GetTempPath(), "sellevex-" + Guid.NewGuid().ToString("N")));
            SharedSettings.ApplyNew();
            await TestSed.ConnectAsync();
            AvConnector.CheckAvestIsInstalled(); // тип CSP для хеша BELT, как при подключении к Avest на старте
            string fileTypes = "[{\"name\":\"Текст\",\"extension\":\".txt\",\"rowId\":\"1\"}]";
            DictionaryHelper.Save(DictionaryTypeKind.FileTypes, ref fileTypes, out _);
            DictionaryLogic.ReadFromLocalStore();
            string folder = Path.Combine(SettingsStorage.WorkDir, "SEND");
            Directory.CreateDirectory(folder);

            EdRcOut rc = await Hatiko.CurrentProvider.GetEdRcOutAsync(500);
            var file = await Call<Task<FileWithEdsModel>>("GetFileWithEdsAsync", rc, rc.Files.Single(), folder, 1, new List<FileOutError>(), false);

            // выгружен под своим описанием, хеш BELT
            Assert.Equal(Path.Combine(folder, "Письмо.txt"), Assert.Single(Directory.GetFiles(folder)));
            Assert.Equal(file.Path, Path.Combine(folder, "Письмо.txt"));
            Assert.Equal("Стенд-ин СЭД: текст тестового исходящего письма.", File.ReadAllText(file.Path));
            Assert.Equal(new FileInfo(file.Path).Length, file.Size);
            Assert.Equal(BeltCalculator.CalcBeltOfFile(file.Path), file.Hash);
            Assert.Equal("attach1", file.ReferenceId);
            // из двух подписей файла берётся только выпущенная от ГосСУОК, время подписи - UTC
            var eds = Assert.Single(file.Edses);
            Assert.Equal(507, eds.Isn);
            Assert.Equal(TestSed.OfficialSignature, eds.Content);
            Assert.Equal("Ivanov", eds.Signer);
            Assert.Equal("2027-03-01T10:20:30Z", eds.SignTime);

            // в JSON пакета файл - ссылка на вложение attach1, подпись - в самом пакете
            string json = JsonConvert.SerializeObject(Call<List<DocTransfer30>>("CreateDocTransfers", new List<FileWithEdsModel> { file }, false));
            var wire = JArray.Parse(json).Single();
            Assert.Equal("attach1", (string)wire["data"]["referenceid"]);
            Assert.Equal(JTokenType.Null, wire["data"]["value"].Type);
            Assert.Equal(".txt", (string)wire["type"]);

            // адресат читает то же
            var received = JsonConvert.DeserializeObject<List<InDocTransfer30>>(json).Single();
            Assert.Equal("Письмо.txt", received.Name);
            Assert.Equal(1, received.OrderNum);
            var signature = received.Signatures.Single();
            Assert.Equal(Convert.FromBase64String(TestSed.OfficialSignature), signature.Value);
            Assert.Equal(new DateTime(2027, 3, 1, 10, 20, 30, DateTimeKind.Utc), signature.SignTime?.ToUniversalTime());
        }
    }
}
