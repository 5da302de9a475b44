/*
 * A department record filled in one of two ways. The internal constructor takes query columns and
 * turns an empty code or name into null. FillByEapiSource copies the same core fields from an
 * EApi.Department object.
 */
using System;
using GarbeVio;

namespace SylaVia
{
	/// <summary>Подразделение / должностное лицо (справочник DEPARTMENT)</summary>
	public sealed class Department_CL : _BaseTreeClassif, IClassifList
	{
		public Department_CL()
		{
		}

		internal Department_CL(int isn, string due, int? isnHighNode, bool isNode, string cardFlag, string name, int weight)
		{
			Isn = isn;
			DCode = due.EmptyToNull();
			ParentIsn = isnHighNode;
			IsNode = isNode;
			CardFlag = cardFlag;
			Name = name.EmptyToNull();
			Weight = weight;
		}

		/// <summary>Признак картотеки ("1" — подразделение является картотекой)</summary>
		public string CardFlag { get; private set; }

		/// <summary>Вес (порядок сортировки)</summary>
		public int Weight { get; private set; }

		public void FillByEapiSource(object source)
		{
			var d = source as EApi.Department;
			// Any source that is not an EApi.Department throws a plain exception. CardFlag and
			// Weight are not set on this path.
			if (d == null)
				throw new Exception();
			Isn = Convert.ToInt32(d.Isn);
			DCode = Convert.ToString(d.DCode);
			Name = Convert.ToString(d.Name);
			ParentIsn = EdConvert.ToInt_N(d.Parent.Isn);
			IsNode = d.IsNode;
		}
	}
}
