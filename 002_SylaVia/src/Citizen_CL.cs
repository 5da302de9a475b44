/*
 * Holds one citizenship classifier entry, an integer Isn and a string Name, set from dynamic
 * values by the internal constructor or copied from an EApi.Citizen.
 */
using System;
using System.Windows.Controls;


namespace SylaVia
{
	/// <summary>Гражданство ТС</summary>
	public sealed class Citizen_CL : _BaseLineClassif, IClassifList
	{
		public Citizen_CL() { }

		/// <summary>Конструктор поля-строки (согласно шаблона)</summary>
		/// <param name="isn">Идентификатор гражданства</param>
		/// <param name="name">Название гражданства</param>
		internal Citizen_CL(dynamic isn, dynamic name) 
		{
			this.Isn = Convert.ToInt32(isn);
			this.Name = Convert.ToString(name);
		}

		public void FillByEapiSource(object source)
		{
			if (  source is EApi.Citizen  )
			{
				var src1 = source as EApi.Citizen;
				this.Isn = Convert.ToInt32(src1.Isn);
				this.Name = Convert.ToString(src1.Name);
				return;
			}
			
			// A null source or any type other than EApi.Citizen throws a bare Exception.
			throw new Exception();
		}

		
	} // end class
}
