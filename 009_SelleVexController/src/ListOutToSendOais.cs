using SylaVia;
using SelleVex.Delo;
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.MelviliaDatabase;
using SelleVex.Parameters;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SelleVex.Controller
{
    /// <summary>
    /// РК СЭД для отправки в ОАИС: вид доставки ОАИС, адресаты - коды СМДО административных процедур (отправка в потоке получения)
    /// </summary>
    public sealed class ListOutToSendOais : BaseDataList<ListOutToSendOais, DocOut>
    {
        #region Методы

        public override async Task RefreshAsync(MelviliaDatabaseContext db)
        {
            Data.Clear();

            //1.Получаем список РК по виду доставки ОАИС
            var rcsToSend = await SqlQueriesCustom.GetRCsSendAsync(OpsInDb.Main.DeliveryKindOaisIsn);
            if (rcsToSend.Count == 0) return;

            //2.Тип сообщения и коды СМДО адресатов - одним запросом на все РК
            var msgTypes = await SqlQueriesCustom.DetermineMessageTypeOaisAsync(SharedVariables.HasSmdoDocPar, rcsToSend.Select(x => x.Isn).ToArray());
            var orgIsns = rcsToSend.SelectMany(x => x.AddrList).Where(x => x.Organiz != null).Select(x => x.Organiz.Isn).Distinct().ToArray();
            var orgsIsns = await SqlQueriesCustom.GetOrganizationsSmdoCodesAsync(orgIsns);

            foreach (var rc in rcsToSend)
            {
                var document = new DocOut(rc.Isn, (RcType)rc.DocKind, rc.RegNum, rc.DocDate, rc.Contents?.Trim(), string.Empty, rc.FilesCnt, msgTypes[rc.Isn], true)
                {
                    DocGroupDue = rc.DocGroupDue
                };

                foreach (var addr in rc.AddrList.Where(x => x.Organiz != null))
                {
                    var smdoCodeList = orgsIsns.Where(x => x.Isn == addr.Organiz.Isn).Select(x => x.SmdoCode).ToArray();
                    document.AddresseeList.Add(new Addressee(addr.IsnRefSend, addr.Organiz.Name, string.Join(Environment.NewLine, smdoCodeList), addr.SendTo, true));
                }

                ChechAddresseeErrors(document.AddresseeList);

                //3.Файлы РК с подписями (подписи передаются в ОАИС)
                try
                {
                    foreach (var file in await Hatiko.CurrentProvider.GetFileListAsync(rc.Isn, true))
                    {
                        // в ОАИС уходят все файлы РК (отметить к отправке некому): пакет берёт только отмеченные
                        var fo = new FileOut(file.Isn, file.DescriptFull, file.Size, file.Sigs.Length != 0) { IsChecked = true };
                        foreach (var fileSig in file.Sigs)
                            fo.Edses.Add(new EdsViewModel(fileSig.Isn, fileSig.FileIsn, fileSig.SignKindIsn, Convert.FromBase64String(fileSig.Content)));
                        document.AttachedFileList.Add(fo);
                    }
                }
                catch (Exception ex)
                {
                    OutOaisLogger.Instance.Write("РК №" + document.RegNum + " от " + document.DocDate.ToShortDateString() + " возникла ошибка при отборе файлов: " + ex.Message, nameof(RefreshAsync));
                    continue;
                }

                Data.Add(document);
            }
        }

        #endregion Методы
    }
}
