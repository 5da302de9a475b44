/*
 * Fills one subdivision classifier entry's Isn and Name from an EApi.ExecStationK object,
 * converting them to int and string.
 */
using System;
using System.Windows.Controls;


namespace SylaVia
{
	/// <summary>Классификатор подразделений ОВД</summary>
	public sealed class ExecStationK_CL : _BaseLineClassif, IClassifList
	{

		public void FillByEapiSource(object source)
		{
			if (  source is EApi.ExecStationK  )
			{
				var src1 = source as EApi.ExecStationK;
				this.Isn = Convert.ToInt32(src1.Isn);
				this.Name = Convert.ToString(src1.Name);
				return;
			}
			
			// Null or mismatched sources throw.
			throw new Exception();
		}

		
	} // end class
}
