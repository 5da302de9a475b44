/*
 * Holds one organization entry of a tree-shaped classifier, with its tax number, postal index,
 * e-mail, address, note and representatives. An entry is built either through the internal
 * constructor from raw values or by copying fields from an EApi.Organiz object with
 * FillByEapiSource.
 */
using System;
using GarbeVio;

namespace SylaVia
{
	public sealed class Organiz_CL : _BaseTreeClassif,IClassifList
	{
		#region cтроитель классификатора Организации
		public Organiz_CL()
		{
		}
		/// <summary>
		/// Every string argument goes through EmptyToNull before it is stored.
		/// </summary>
		internal Organiz_CL(
			int isn, int? parentIsn, bool isNode,
			string due, string name,
			string unp, string pindex, string email, string address, string note)
		{
			Isn = isn;
			ParentIsn = parentIsn;
			IsNode = isNode;
			DCode = due.EmptyToNull();
			Name = name.EmptyToNull();
			UNP = unp.EmptyToNull();
			PIndex = pindex.EmptyToNull();
			Email = email.EmptyToNull();
			Address = address.EmptyToNull();
			Note = note.EmptyToNull();
		}

		#endregion
		#region CEP api интерфейс
		/// <summary>УНП</summary>
		public string UNP { get; internal set; }
		/// <summary> Почтовый индекс </summary>
		public string PIndex { get; internal set; }
		/// <summary> E-mail </summary>
		public string Email { get; internal set; }
		/// <summary> Адрес</summary>
		public string Address { get; internal set; }
		/// <summary> телефоны, также не сохраняем
		/// </summary>
		[Obsolete("unused")]
		public string Phone { get; internal set; }
		/// <summary>информация о регионе, нужны только визуализатору
		/// </summary>
		public DpRegion Region { get; internal set; }
		/// <summary> Описание</summary>
		public string Note { get; internal set; }
		//httpApi - может заполнить самостоятельно
		internal DpRepresentative[] _Representatives;//представители
		/// <summary>
		/// Hands out the field's own array, with no copy; this class never assigns it, so it stays
		/// null unless set from within the assembly.
		/// </summary>
		public DpRepresentative[] Representatives { get { return _Representatives; } }
		/// <summary>
		/// Accepts only an EApi.Organiz. Null or any other type throws a plain Exception, and
		/// Phone, Region, Note and Representatives are left unchanged.
		/// </summary>
		public void FillByEapiSource(Object source)
		{
			EApi.Organiz src = source as EApi.Organiz;
			if (src != null)
			{
				Isn = Convert.ToInt32(src.Isn);
				DCode = CustomConverter.ToString(src.DCode);
				Name = CustomConverter.ToString(src.Name);
				// The source's INN value is stored as UNP.
				UNP = CustomConverter.ToString(src.INN);
				PIndex = CustomConverter.ToString(src.PostIndex);
				Email = CustomConverter.ToString(src.EMAIL);
				Address = CustomConverter.ToString(src.Address);
				// The parent key is converted to a nullable int, so a root entry can have no
				// parent.
				ParentIsn = EdConvert.ToInt_N(src.Parent.Isn);
				IsNode = src.IsNode;
			}
			else throw new Exception();
		}
		#endregion
	}
}
