/*
 * Fills one structural subdivision classifier entry's Isn and Name from an EApi.ExecStationL
 * object; only the implicit parameterless constructor exists.
 */
using System;
using System.Windows.Controls;


namespace SylaVia
{
	/// <summary>Классификатор структурных подразделений ОВД</summary>
	public sealed class ExecStationI_CL : _BaseLineClassif, IClassifList
	{

		public void FillByEapiSource(object source)
		{
			if (  source is EApi.ExecStationL  )
			{
				var src1 = source as EApi.ExecStationL;
				this.Isn = Convert.ToInt32(src1.Isn);
				this.Name = Convert.ToString(src1.Name);
				return;
			}
			
			// A null source or any other type throws Exception.
			throw new Exception();
		}

		
	} // end class
}
