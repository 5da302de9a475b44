using System;
using System.Windows.Controls;


namespace SylaVia
{
	/// <summary>Категория ТС</summary>
	public sealed class Category_CL : _BaseLineClassif, IClassifList
	{
		public Category_CL() { }

		/// <summary>Конструктор поля-строки (согласно шаблона)</summary>
		/// <param name="isn">Идентификатор категории ТС</param>
		/// <param name="name">Название категории</param>
		internal Category_CL(dynamic isn, dynamic name) 
		{
			this.Isn = Convert.ToInt32(isn);
			this.Name = Convert.ToString(name);
		}

		public void FillByEapiSource(object source)
		{
			if (  source is EApi.Category  )
			{
				var src1 = source as EApi.Category;
				this.Isn = Convert.ToInt32(src1.Isn);
				this.Name = Convert.ToString(src1.Name);
				return;
			}
			
			throw new Exception();
		}

		
	} // end class
}
