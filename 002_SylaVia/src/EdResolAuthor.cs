namespace SylaVia {
	/// <summary>
	/// Автор резолюции. Содержит отдельно поля должности и фамилии.
	/// </summary>
	public sealed class EdResolAuthor {
		#region props
		public System.Guid Edid { get; }
		public string Post { get; }
		public string Surname { get; }
		#endregion

		#region methods
		internal EdResolAuthor(object post, object surname) {
			Post = System.Convert.ToString((dynamic)post);
			Surname = System.Convert.ToString((dynamic)surname);
			Edid = System.Guid.NewGuid();
		}
		public override string ToString() {
			return Surname;
		}
		#endregion
	} // public sealed class EdResolAuthor
} // namespace SylaVia
