/*
 * Lists a project card's files from one getPrjRc query and maps each file's signatures to
 * RkFileSign. Signature content is fetched for every signature, with one awaited
 * CoreHost.GetEdsByBlobAsync call each, in sequence. Any exception while mapping or fetching
 * propagates out of the method.
 */
using System;
using System.Threading.Tasks;
using GarbeVio;

namespace SylaVia
{
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider
	{
		public async Task<RcFileInfo[]> GetPrjFilesAsync(int prjIsn)
		{
			dynamic s = await ExecuteDynamicAsync
				(
					"{getPrjRc(isnPrj:" + prjIsn + ")" +
						"{refFiles" +
							"{isnRefFile,description,insDate,name,filesize," +
								"refFileEds" +
									"{isnRefFileEds,isnSignKind,certificateOwner,edsData,signingDate," +
									"signKindCl{classifName}}}}}"
				);

			RcFileInfo[] fi =
				new RcFileInfo[
					s.data.getPrjRc.refFiles.Count
				];

			for(int i = 0; i < fi.Length; ++i)
			{
				dynamic D = s.data.getPrjRc.refFiles[i];
				string ext = Exts_String.GetExtension(Convert.ToString(D.description));
				long fs = 0;
				long B = 0;
				// A missing or non-numeric filesize leaves the size at 0.
				if(long.TryParse(Convert.ToString(D.filesize), out B))
					fs = B;
				fi[i] = new RcFileInfo
				(
					D.isnRefFile,
					D.description,
					D.insDate,
					ext,
					fs,
					false
				);

				// When refFileEds is null, Sigs is not assigned here and keeps whatever the
				// RcFileInfo constructor set; otherwise it is sized to the signature count and
				// filled by index.
				if(D.refFileEds != null)
				{
					fi[i].Sigs = new RkFileSign[D.refFileEds.Count];
					for(int j = 0; j < D.refFileEds.Count; ++j)
					{
						string SKC = null;
						dynamic E = D.refFileEds[j];
						if(E.signKindCl != null)
							SKC = E.signKindCl.classifName;
						DateTime? DT = null;
						DateTime SD = default(DateTime);
						// An unparseable signingDate leaves the date null.
						if(DateTime.TryParse(Convert.ToString(E.signingDate), out SD))
							DT = SD;
						RkFileSign RS = new RkFileSign
						(
							E.isnRefFileEds,
							D.isnRefFile,
							E.isnSignKind,
							SKC,
							(string)E.certificateOwner,
							DT
						);
						GrafEds GE = await CoreHost.GetEdsByBlobAsync(E.edsData);
						RS.Content = GE.SigContent;
						RS.ContentRaw = GE.SigContentRaw;
						fi[i].Sigs[j] = RS;
					}
				}
			}

			return fi;
		}
	}
}
