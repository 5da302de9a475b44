/*
 * Converts a registration card's resolutions, read through EosLogic as dynamic COM objects, into
 * an array of EdResolution models, each holding its replies and each reply its attached files. The
 * walk is three levels deep and each level is sized by the count the object reports: ResolCnt,
 * ReplyCnt and FilesCnt. Only a missing card throws; author, executor and station are filled only
 * when their ErrCode is zero, and dates that are DBNull or fail to convert are skipped, so those
 * members keep their defaults.
 */
using System;
using System.Threading.Tasks;
using EApi;

namespace SylaVia
{
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        public async Task<EdResolution[]> GetRcResolutionsAsync(int rcIsn)
        {
            // The short delay makes the method yield once before the synchronous COM calls below
            // run.
            await Task.Delay(10);

            dynamic rc = EosLogic.GetRc(rcIsn);
            // A null card is the one case that throws, and the message carries the requested ISN.
            if (rc == null) throw new Exception($"РК isn:{rcIsn} не найдена");

            // The array is sized from ResolCnt up front and filled by index, so its length matches
            // the reported count.
            EdResolution[] resolutions = new EdResolution[rc.ResolCnt];

            for (int j = 0; j < rc.ResolCnt; j++)
            {
                Resolution res = rc.Resolution[j];
                EdResolution ed = new EdResolution
                {
                    Isn = Convert.ToInt32(res.Isn),
                    Text = Convert.ToString(res.Text) ?? string.Empty,
                    Note = Convert.ToString(res.Note) ?? string.Empty,
                    Weight = Convert.ToInt32(res.Weight),
                    Date_CR = Convert.ToDateTime(res.Date_CR)
                };

                // A non-zero ErrCode on the author object means no author is attached, so Author
                // is left unset.
                if (res.Author.ErrCode == 0)
                {
                    ed.Author = new EdResolAuthor( res.Author.Post, res.Author.Surname );
                }

                // Each optional date is set only when it is not DBNull; a value that fails to
                // convert is ignored and the date keeps its default.
                try { if (!(res.ResolDate is DBNull)) { ed.ResolDate = Convert.ToDateTime(res.ResolDate); } } catch { }
                try { if (!(res.PlanDate is DBNull)) { ed.PlanDate = Convert.ToDateTime(res.PlanDate); } } catch { }
                try { if (!(res.FactDate is DBNull)) { ed.FactDate = Convert.ToDateTime(res.FactDate); } } catch { }

                ed.Replies = new EdReply[res.ReplyCnt];
                for (int k = 0; k < res.ReplyCnt; k++)
                {
                    Reply reply = res.Reply[k];
                    EdReply edReply = new EdReply
                    {
                        Isn = Convert.ToInt32(reply.Isn),
                        Text = Convert.ToString(reply.Text),
                        Main = Convert.ToBoolean(reply.Main),
                        OrderExec = Convert.ToInt32(reply.OrderExec)
                    };

                    try
                    {
                        // The station is attached only when ErrCode is zero and its name is
                        // non-empty; any exception while reading it leaves StationK unset.
                        if (reply.Station.ErrCode == 0)
                        {
                            int eStationISN = Convert.ToInt32(reply.Station.Isn);
                            string eStationName = Convert.ToString(reply.Station.Name);
                            if (!string.IsNullOrEmpty(eStationName)) edReply.StationK = new EdStation(eStationISN, eStationName);
                        }
                    }
                    catch { }

                    try
                    {
                        if (reply.Executor.ErrCode == 0)
                        {
                            edReply.Executor = new EdReplyExecutor(reply.Executor.Post, reply.Executor.Surname);
                        }
                    }
                    catch { }

                    try { if (!(reply.FactDate is DBNull)) { edReply.FactDate = Convert.ToDateTime(reply.FactDate); } } catch { }

                    int filesCnt = Convert.ToInt32(reply.FilesCnt);
                    edReply.Files = new EdResolReplyFile[filesCnt];
                    for (int i = 0; i < filesCnt; i++)
                    {
                        Files files = reply.Files[i];
                        EdResolReplyFile file = new EdResolReplyFile
                        {
                            ISN = Convert.ToInt32(files.Isn),
                            Description = Convert.ToString(files.Descript),
                            Name = Convert.ToString(files.Name),
                            SigCount = Convert.ToInt32(files.EDScnt)
                        };

                        edReply.Files[i] = file;
                    }

                    ed.Replies[k] = edReply;
                }

                resolutions[j] = ed;
            }

            return resolutions;
        }
    }
}
