/*
 * Builds a DpFlatRc summary of a РК loaded through EosLogic. It holds the ISN and kind,
 * registration fields, plan date, contents, note and every additional property keyed by its API
 * name. When the РК cannot be loaded, the method returns null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarbeVio;

namespace SylaVia
{
	/// <summary>
	/// Интерфейс работы с ДЕЛОПРОИЗВОДСТВОМ - провайдер для работы через API.
	/// </summary>
	public sealed partial class EapiProvider : BaseProvider, IDeloProvider
	{
		/// <summary>
		/// Вернуть обобщенную информацию по конверту.
		/// </summary>
		public async Task<DpFlatRc> GetFlatRcAsync (int rcIsn, bool fillAddProps=false)
		{
			var rc = EosLogic.GetRc(rcIsn);

			if (rc == null)
				return null;

			await Task.Delay(10);

			var p = new DpFlatRc(Convert.ToInt32(rc.Isn), Convert.ToInt32(rc._ObjectKind));
			p.CardRegDue = Convert.ToString(rc.CardReg.DCode); ;
			p.RegNumber = Convert.ToString(rc.RegNum);
			p.RegDate = Convert.ToDateTime(rc.DocDate);
			p.PlanDate = EdConvert.ToDateTime_N(rc.PlanDate);
			p.Contents = Convert.ToString(rc.Contents);
			p.Note = Convert.ToString(rc.Note);

			// IsCollective and IsAnonim are read only for kinds other than Исходящий; for
			// Исходящий they keep their default values.
			if (p.Kind != RcType.Исходящий)
			{
				p.IsCollective = Convert.ToBoolean(rc.IsCollective);
				p.IsAnonim = Convert.ToBoolean(rc.IsAnonim);
			}
			int cnt = Convert.ToInt32 (rc.AddPropsCnt); //нужно количество аддпропертей
			// Values come from ValueAddProps by API name. Dictionary.Add throws if two properties
			// share the same APIName.
			p.AddProps = new Dictionary<string,object>(cnt);
			for (var i = 0; i < cnt; i++)
			{
				var item = rc.AddProps[i]; 
				
				string apiName = Convert.ToString(item.APIName);
				var value = rc.ValueAddProps (apiName);
				p.AddProps.Add(apiName, value);
			}

			return p;
		}
	}
}
