using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SelleVex.Delo;
using SelleVex.Parameters;
using SylaVia;
using Xunit;

namespace SELLEVEX.Tests.Sed
{
    /// <summary>
    /// Задания СЭД в режиме Graf через стенд-ин (stubs/GrafServer): вход и кэш, РК исходящего с файлами
    /// и подписями, регистрация входящего с файлом и подписью, отметка об отправке, неудачный вход
    /// </summary>
    [Collection("SharedSettings")]
    public class GrafJobsTests : IClassFixture<GrafFixture>
    {
        private readonly GrafFixture _graf;

        public GrafJobsTests(GrafFixture graf) => _graf = graf;

        [Fact]
        public async Task Login_FillsUserCardsAndDocGroupsForRegistration()
        {
            IDeloProvider sed = await _graf.ConnectAsync();

            Assert.Equal(3611, sed.ActiveUser.Isn);
            Assert.Equal("24.3.1", sed.DB_VERSION);
            CardModel card = Assert.Single(sed.AvailableCards);
            Assert.Equal("0.1.", card.DCode);
            Assert.Contains(CardPermission.REGDOC, card.Permissions);
            Assert.Equal(41, sed.IsnOfMainCabinetOfMainCardOfCurrentUser);
            var groups = Assert.Single(sed.CardsForRegistration).DocGroups;
            Assert.Equal(new[] { "0.11.", "0.13." }, groups.Select(x => x.DCode).OrderBy(x => x));
            Assert.Equal(RcType.Входящий, groups.Single(x => x.DCode == "0.11.").RcKind);
            Assert.True(SharedVariables.IsSedDbVerGreatThan15_3);
        }

        [Fact]
        public async Task Login_WithWrongPassword_FailsWithServerMessage()
        {
            var ex = await Assert.ThrowsAsync<Exception>(() => _graf.ConnectAsync("wrong"));
            Assert.Equal("Ошибка при подключении к БД СЭД: Неверное имя пользователя или пароль", ex.Message);
        }

        [Fact]
        public async Task GetEdRcOut_ReadsOutgoingCardWithFileAndSignature()
        {
            IDeloProvider sed = await _graf.ConnectAsync();

            EdRcOut rc = await sed.GetEdRcOutAsync(500);

            Assert.Equal(RcType.Исходящий, rc.Kind);
            Assert.Equal("1", rc.RegNum);
            Assert.Equal("0.12.", rc.DocGroupDCode);
            Assert.Equal("Министерство связи", Assert.Single(rc.Addresses).SenderName);
            Assert.Single(rc.PersonSigns);
            EdFile file = Assert.Single(rc.Files);
            Assert.Equal("Письмо.txt", file.Name);
            EdEds eds = Assert.Single(file.EDSes);
            Assert.Equal("Иванов Иван Иванович", eds.Certificate_Owner);
            Assert.Equal("ЭЦП", eds.SignKind.Name);
        }

        [Fact]
        public async Task RegisterIncoming_CreatesCardAndAttachesFileWithSignature()
        {
            IDeloProvider sed = await _graf.ConnectAsync();
            CardFullModel card = sed.CardsForRegistration.Single();
            EdDocGroupModel group = card.DocGroups.Single(x => x.DCode == "0.11.");

            var corrDate = new DateTime(2024, 6, 3);
            Assert.False(await SqlQueriesCustom.CheckDocumentExistanceAsync("01-02/15", corrDate, "0.81."));

            int cardIsn = await sed.ExecuteScalarAsync<int>($"{{getDepartment(due:\"{card.Card.DCode}\"){{isnNode}}}}");
            int rcIsn = await sed.StoredProcedures.CreateDocRcInGrafAsync(group, cardIsn, DateTime.Now, 1, "2 л.", null,
                "О входящем документе", "СМДО", new[] { "0.1.5." }, 90, "0.81.", "01-02/15", corrDate, "Петров", 40, null, 1, false, false);
            RcCardDocGroupModel reg = await sed.GetRcCardAndDocGroupAsync(rcIsn);
            Assert.Equal("0.1.", reg.CardDue);
            Assert.Equal("0.11.", reg.DocGroupDue);

            string path = Path.Combine(Path.GetTempPath(), "Входящее.txt");
            File.WriteAllText(path, "текст входящего");
            int fileIsn = await sed.StoredProcedures.UploadFileAsync(rcIsn, path);
            File.Delete(path);
            string sig = Convert.ToBase64String(Encoding.UTF8.GetBytes("подпись входящего"));
            int sigIsn = await sed.StoredProcedures.UploadSigAsync(fileIsn, sig, 60, "Петров Петр Петрович", DateTime.Now);

            RcFileInfo file = Assert.Single(await sed.GetFileListAsync(rcIsn, true));
            Assert.Equal(fileIsn, file.Isn);
            Assert.Equal("Входящее.txt", file.DescriptFull);
            Assert.Equal(Encoding.UTF8.GetByteCount("текст входящего"), file.Size);
            RkFileSign fileSig = Assert.Single(file.Sigs);
            Assert.Equal(sigIsn, fileSig.Isn);
            Assert.Equal(sig, fileSig.Content);
            Assert.True(await SqlQueriesCustom.CheckDocumentExistanceAsync("01-02/15", corrDate, "0.81."));

            // сопроводительный документ: корреспондент - организация, контакт СМДО отправителя
            await sed.StoredProcedures.AddCoverDocAsync(rcIsn, "0.81.", "01-02/16", corrDate, 90, "Петров", "Сопроводительное письмо", "");
            Assert.Equal("Министерство связи", Assert.Single(await sed.GetCoverDocsAsync(rcIsn)).Corresp);
            var cover = await sed.ExecuteRowsAsync($"{{refCorrespsPg(filter:{{and:[{{isnDocInp:{{equal:{{value:{rcIsn}}}}}}}{{correspKind:{{equal:{{value:AccompanyingDocument}}}}}}]}}){{items{{isnContact}}}}}}");
            Assert.Equal("90", Assert.Single(cover).Columns["isnContact"].Data);
        }

        [Fact]
        public async Task UpdateRefSend_MarksAddresseeAsSent()
        {
            IDeloProvider sed = await _graf.ConnectAsync();
            var sent = new DateTime(2024, 6, 4, 12, 0, 0);

            await sed.StoredProcedures.UpdateRefSendAsync(500, 502, 90, sent, "Министерство связи", 40, "отправлено по СМДО", "", null, 0);

            AddrModel addr = (await sed.GetRcAddrsAsync(500)).Single(x => x.IsnRefSend == 502);
            Assert.Equal(sent.Date, addr.SendDate?.Date);
            Assert.Equal("отправлено по СМДО", addr.Note);
        }
    }
}
