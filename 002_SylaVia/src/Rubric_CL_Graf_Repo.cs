/*
 * Loads rubric classifier entries page by page through query strings sent to the provider, turning
 * each returned item into a Rubric_CL and returning all pages as one array.
 */
namespace SylaVia
{
using System;
using System.Collections.Generic;
	using System.Threading.Tasks;
	using BraroRa;

	using EdModels;
	using GarbeVio;

	public sealed class Rubric_CL_Graf_Repo : _BaseGrafClassifRepo
	{
		public Rubric_CL_Graf_Repo(IDeloProvider prov) : base(prov)
		{
		}
		public override async Task<IClassif[]> GetAsync(ClassifSelectorOptions cso)
		{
			var cls = new List<Rubric_CL>();
			// Sent as the after argument and raised by 500 per request, so requests carry -1, 499,
			// 999 and so on.
			int after = -1;
			while (true)
			{
				string mql = 
					"{rubricClsPg(after:\"" + after.ToString() + "\",first: " + 500.ToString() + "," + GetFilter(cso, true, "classifName") + "){items{isnNode isNode isnHighNode due classifName, rubricCode note}}}";
				dynamic what = await _prov.ExecuteDynamicAsync(mql);
				after += 500;
				// Only an empty page ends the loop, so a short last page still costs one more
				// request.
				if (what.data.rubricClsPg.items.Count == 0) break;
				foreach (var x in what.data.rubricClsPg.items)
				{
					int isn = Convert.ToInt32(x.isnNode);
					// Unlike isnNode, the parent reference is kept as a nullable int.
					int? isn_hightree = EdConvert.ToInt_N(x.isnHighNode);
					
					bool isNode = Convert.ToBoolean(x.isNode);
					string treeName = CustomConverter.ToString(x.due);
					string ClName = CustomConverter.ToString(x.classifName);
					string RubricCode = CustomConverter.ToString(x.rubricCode);
					string Note = CustomConverter.ToString(x.note);
					cls.Add(new Rubric_CL(isn, isn_hightree, isNode, treeName, ClName, RubricCode, Note));
				}
			}
			return cls.ToArray();
		}
	}
}
