/*
 * Maps each card permission to the function-list entry it enables, building the dictionary on
 * first read of Links and returning the same instance afterward.
 */
using System.Collections.Generic;
using static SylaVia.CardPermission;
using static SylaVia.FuncList;


namespace SylaVia
{
	public static class FuncAssociation
	{
		/// <summary>
		/// Stays null until Links is first read, then holds the shared table.
		/// </summary>
		static Dictionary<CardPermission, FuncList> _Links;
		public static Dictionary<CardPermission, FuncList> Links
		{
			get
			{
				// Add throws on a duplicate key, so each permission may appear only once among the
				// twenty-one pairs registered below.
				if (_Links == null)
				{
					_Links = new Dictionary<CardPermission, FuncList>();
					_Links.Add(RegCard, SmdoRegTest);
					_Links.Add(RegCardP, SmdoRegProd);
					_Links.Add(LetterCard, ViewLettersList);
					_Links.Add(ElDocCard, ViewDocsList);
					_Links.Add(OtherDocsCard, OtherDocsList);
					_Links.Add(IncAllCard, IncomingAll);
					_Links.Add(IncCard, IncomingZavKanc);
					_Links.Add(ReportCard, Reports);
					_Links.Add(ResolAvailable, ResolutionAvailable);
					_Links.Add(JobTaskCard, JobTask);
					_Links.Add(DeloCard, Files);
					_Links.Add(TempDeloCard, TempFiles);
					_Links.Add(FixFailDocs, FileFailDocFixer);
					_Links.Add(AdminPanel, AdminPanel2);
					_Links.Add(XmlRegistration, XmlReg);
					_Links.Add(ToReview, ViewOnReview);
					_Links.Add(LoadFromSmdo, LoadFromSmdoView);
					_Links.Add(RegFilesSmdo, RegFilesSmdoView);
					_Links.Add(ElectronicDeloArchive, ElectronicDeloArchiveView);
					_Links.Add(GrafDocsCardPermission, GrafDocs);
					_Links.Add(GrafTaskCardPermission, GrafTask);
				}
				return _Links;
			}
		}
	}

}
