/*
 * Builds cover documents for a registration card by reading its correspondents through the EApi
 * object model and keeping only those of kind 2. For each one it takes the organization name when
 * it can be read, fills a DpCoverDoc and marks whether the name is empty. Cards of any object kind
 * other than 1 or 2 yield an empty array.
 */
namespace SylaVia
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// Загрузка поисковок
        /// </summary>
        /// <param name="rcIsn">ИД документа</param>
        public async Task<DpCoverDoc[]> GetCoverDocsAsync(int rcIsn)
        {
            // The delay only makes the method yield once, and the remaining work runs
            // synchronously after it.
            await Task.Delay(10);

            List<DpCoverDoc> docs = new List<DpCoverDoc>();

            dynamic rc = EosLogic.GetRc(rcIsn);

            if (rc._ObjectKind == 1 || rc._ObjectKind == 2)
            {
                int esCnt = Convert.ToInt32(rc.CorrespCnt);

                for (int i = 0; i < esCnt; i++)
                {
                    EApi.Correspondent e = rc.Corresp[i];

                    // только поисковки !
                    if (e.Kind == 2)
                    {
                        string correspName = string.Empty;
                        if (e.Organiz != null)
                        {
                            // A failure to read the organization is swallowed and the name stays
                            // empty. The document is still added, with NULL_CORR_NAME set.
                            try
                            {
                                EApi.Organiz o = e.Organiz as EApi.Organiz;
                                if (o != null)
                                {
                                    correspName = Convert.ToString(o.Name);
                                }
                            }
                            catch
                            {
                            }
                        }

                        DpCoverDoc doc = new DpCoverDoc(e.Isn,
                            e.Contents,
                            correspName,
                            e.OutNum,
                            e.OutDate,
                            e.Sign,
                            e.Consists,
                            e.Note);

                        doc.NULL_CORR_NAME = string.IsNullOrEmpty(correspName);

                        docs.Add(doc);
                    }
                }

                return docs.ToArray();
            }

            return docs.ToArray();
        }
    }
}
