namespace SylaVia
{
	public static class DeloProviderExtensionsP
	{
		/// <summary>
		/// Делает вставку в строку
		///		которую будем отправлять на сервер в качестве параметра
		///		защищённой от предстоящих неправильных символов
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string FixForGrafSubquery(this string source)
		{
			if (string.IsNullOrEmpty(source)) return source;

			source = source.Replace("\r", ""); //каретка
			source = source.Replace("\n", ""); //переход на следующую строку

			//делаем \ -> \\ и " -> \"
			source = source.Replace("\\", @"\\"); //"сдвоим" слэши
			source = source.Replace("\"", "\\\""); //перепишем кавычки кавычками с экранирующим слэшем
			return source;
		}

		/// <summary>
		/// "Замочим" слэши в строке параметра
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string FixSlash(this string source)
		{
			if (string.IsNullOrEmpty(source)) return source;
			return source.Replace("\\", @"\\");
		}
	}
}
