/*
 * Holds one document group entry of a tree classifier, filled either from plain values through the
 * internal constructor or from an EApi.DocGroup object.
 */
using System;
using GarbeVio;	

namespace SylaVia
{
	public sealed class DocGroup_CL : _BaseTreeClassif, IClassifList
	{
		#region construction

		public DocGroup_CL()
		{
		}

		internal DocGroup_CL(int isn, int? parentIsn, bool isNode, string due, string name, DocgroupRcType rcType)
		{
			Isn = isn;
			DCode = due.EmptyToNull();
			Name = name.EmptyToNull();
			ParentIsn = parentIsn;
			IsNode = isNode;
			RcType = rcType;
		}
		#endregion construction
		public DocgroupRcType RcType { get; internal set; }

		public void FillByEapiSource(object source)
		{
			// A null source or any other type fails the cast and ends in the exception below.
			var d = source as EApi.DocGroup;
			if (d != null)
			{
				Isn = Convert.ToInt32(d.Isn);
				DCode = Convert.ToString(d.DCode);
				Name = Convert.ToString(d.Name);
				ParentIsn = EdConvert.ToInt_N(d.Parent.Isn);
				IsNode = d.IsNode;
				try
				{
					// RcKind values 1, 2 and 3 set RcType; any other value, or an exception while
					// reading it, leaves RcType unchanged.
					if (d.RcKind == 1)
					{
						RcType = DocgroupRcType.Incoming;
					}
					if (d.RcKind == 2)
					{
						RcType = DocgroupRcType.CitizenLetter;
					}
					if (d.RcKind == 3)
					{
						RcType = DocgroupRcType.Outgoing;
					}
				}
				catch
				{
				}
			}
			else throw new Exception();
		}
	}
}
