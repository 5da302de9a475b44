/*
 * Fills an address record from one of two sources: FillByEapi copies a typed EApi.Addr, and
 * FillByGraf reads a dynamic object and derives the kind and sender name from whichever sub-object
 * is present.
 */
using System;

namespace SylaVia
{
	public sealed class EdAddresse : EApiBase
	{
		internal EdAddresse()
		{
		}
		internal void FillByEapi(EApi.Addr source)
		{
			this.Isn = Convert.ToInt32(source.Isn);
			DateTime valueSendDate;
			// An unparseable date leaves SendDate unchanged, null on a fresh instance.
			if (DateTime.TryParse(Convert.ToString(source.SendDate), out valueSendDate)) this.SendDate = valueSendDate;
			this.KindAddr = Convert.ToString(source.KindAddr);
		}
		internal void FillByGraf(dynamic source)
		{
			this.Isn = Convert.ToInt32(Convert.ToString(source.isnRefSend));
			DateTime valueSendDate;
			if (DateTime.TryParse(Convert.ToString(source.sendDate), out valueSendDate)) this.SendDate = valueSendDate;
			// The checks run in sequence, so when several are non-null the last one wins:
			// department over citizen over organization.
			if (source.organizCl != null)
			{
				KindAddr = "Organiz";
				this.SenderName = Convert.ToString(source.organizCl.classifName);
			}
			if (source.citizen != null)
			{
				KindAddr = "Citizen";
				this.SenderName = Convert.ToString(source.citizen.citizenSurname);
			}
			if (source.department != null)
			{
				KindAddr = "Department";
				this.SenderName = Convert.ToString(source.department.classifName);
			}
		}
		public DateTime? SendDate { get; internal set; }
		public string KindAddr { get; internal set; }
		public string SenderName { get; internal set; }
	}
}
