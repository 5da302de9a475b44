/*
 * Reads the resolutions of a registration card with one GraphQL query and maps them into
 * EdResolution objects. Each resolution carries its replies, and each reply carries its attached
 * files. Identifiers, text, weight and creation date are converted directly, so a value that
 * cannot be converted makes the whole call fail. Optional dates, reply status and reply executor
 * are converted inside empty catch blocks, so a bad value there only leaves that property unset.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Security.Policy;

namespace SylaVia
{
	sealed public partial class GrafProvider: BaseProvider, IDeloProvider
	{
		async public Task<EdResolution[]> GetRcResolutionsAsync(int rcIsn)
		{
			var query = "{result:getDocRc(isnDoc:" + rcIsn + "){resolutions{insDate,resolutionText,resolutionDate,note,weight,planDate,factDate,isnResolution,authorDepartment{duty,surname},replies{isnReply,replyText,mainFlag,orderExec,statusReplyCl{isnLclassif,classifName},department{duty,classifName},replyDate,refFiles{isnRefFile,description,name,edsCnt}}}}}";
			var obj = await ExecuteDynamicAsync(query);

			// The output array has one slot per returned resolution, filled in response order.
			EdResolution[] edrs = new EdResolution[(int)obj.data.result.resolutions.Count];
			for (int i = 0; i < (int)obj.data.result.resolutions.Count; i++)
			{
				var er = obj.data.result.resolutions[i];

				EdResolution rr = new EdResolution();
				rr.Isn = Convert.ToInt32(er.isnResolution);
				rr.Text = Convert.ToString(er.resolutionText) ?? string.Empty;
				rr.Note = Convert.ToString(er.note) ?? string.Empty;
				rr.Weight = Convert.ToInt32(er.weight);
				rr.Date_CR = Convert.ToDateTime(er.insDate);

                //authorDepartment / duty:surname
                if (er.authorDepartment != null) 
					rr.Author = new EdResolAuthor(er.authorDepartment.duty, er.authorDepartment.surname);

                // Each optional date has its own try block. A failed conversion leaves only that
                // date unset and keeps the other dates and the rest of the resolution intact.
                try
                {
                    //resolutionDate
                    if (!(er.resolutionDate is DBNull))
                        rr.ResolDate = Convert.ToDateTime(er.resolutionDate);
                }
                catch { }

                try
                {
                    //planDate
                    if (er.planDate != null)
                        rr.PlanDate = Convert.ToDateTime(er.planDate);
                }
                catch { }

                try
                {
                    //factDate
                    if (er.factDate != null)
                        rr.FactDate = Convert.ToDateTime(er.factDate);
                }
                catch { }

                //replies
                rr.Replies = new EdReply[er.replies.Count];
				// Replies keep the server's order. Main and OrderExec are copied straight from
				// mainFlag and orderExec.
				for (int j = 0; j < (int)er.replies.Count; j++)
				{
					var reply = er.replies[j];

					EdReply re = new EdReply();
					re.Isn = Convert.ToInt32(reply.isnReply);
					re.Text = Convert.ToString(reply.replyText);
					re.Main = Convert.ToBoolean(reply.mainFlag);
					re.OrderExec = Convert.ToInt32(reply.orderExec);

					//statusReplyCl / isnLclassif:classifName
					try
					{
						if (reply.statusReplyCl != null)
						{
							var _isn = Convert.ToInt32(reply.statusReplyCl.isnLclassif);
							var _lcl = Convert.ToString(reply.statusReplyCl.classifName);

							// A status is attached only when its classifier name is non-empty, so
							// a status that has only an ISN is dropped.
							if (!String.IsNullOrEmpty(_lcl))
								re.StationK = new EdStation(_isn, _lcl);
						}
					}
					catch { }

					//executor / duty:department.classifName
					try
					{
						if (reply.department != null)
							re.Executor = new EdReplyExecutor(reply.department.duty, reply.department.classifName);
					}
					catch { }

					//replyDate
					try
					{
						//replyDate
						if (reply.replyDate != null)
							re.FactDate = Convert.ToDateTime(reply.replyDate);
					}
					catch { }

					//refFiles
					int c = Convert.ToInt32(reply.refFiles.Count);
					// The files array has one entry per refFiles item, in response order. SigCount
					// copies edsCnt as the server reports it.
					re.Files = new EdResolReplyFile[c];
					for (int k = 0; k < c; k++)
					{
						var f = reply.refFiles[k];

						EdResolReplyFile rf = new EdResolReplyFile();
						rf.ISN = Convert.ToInt32(f.isnRefFile);
						rf.Description = Convert.ToString(f.description);
						rf.Name = Convert.ToString(f.name);
						rf.SigCount = Convert.ToInt32(f.edsCnt);

						re.Files[k] = rf;
					}

					rr.Replies[j] = re;
				}

				edrs[i] = rr;
			}

			return edrs;
		}
	}
}
