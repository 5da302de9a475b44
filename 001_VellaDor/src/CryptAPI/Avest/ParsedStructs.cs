using System;

namespace VellaDor.CryptAPI.Avest
{
	/// <summary>
	/// Подпись
	/// </summary>
	public sealed class ParsedSign : BaseHandler
	{
		/// <summary>
		/// Сообщение, в которое входит подпись
		/// </summary>
		public ParsedMessage ParentMessage { get; }
		/// <summary>
		/// Индекс подписи
		/// </summary>
		public int Index { get; }
		/// <summary>
		/// Время создания подписи
		/// </summary>
		public DateTime? SignDateTime { get; internal set; }
		/// <summary>
		/// Время создания подписи в строковом виде
		/// </summary>
		public string SignDateTimeStr
		{
			get
			{
				if (SignDateTime == null)
				{
					return null;
				}
				return SignDateTime.Value.ToString("dd.MM.yyyy HH:mm:ss");
			}
		}

		/// <summary>
		/// СОКи подписи
		/// </summary>
		public StdCert[] Certs { get; internal set; }
		private StdCert _SelectedCert;
		/// <summary>
		/// Выбранный СОК
		/// </summary>
		public StdCert SelectedCert
		{
			get { return _SelectedCert; }
			set { SetPropertyCustom(ref _SelectedCert, value); }
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="parentMessage"></param>
		/// <param name="index"></param>
		/// <param name="handle"></param>
		internal ParsedSign(ParsedMessage parentMessage, int index, IntPtr handle)
		{
			ParentMessage = parentMessage;
			Index = index + 1;
			Handle = handle;
			Certs = new StdCert[0];
		}
	}

	/// <summary>
	/// Сообщение
	/// </summary>
	public sealed class ParsedMessage : BaseHandler
	{
		/// <summary>
		/// Имя файла
		/// </summary>
		public string FileName { get; }

		/// <summary>
		/// Подписи в сообщении
		/// </summary>
		public ParsedSign[] Signs { get; internal set; }

		private ParsedSign _SelectedSign;
		/// <summary>
		/// Выбранная подпись
		/// </summary>
		public ParsedSign SelectedSign
		{
			get { return _SelectedSign; }
			set { SetPropertyCustom(ref _SelectedSign, value); }
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="handle"></param>
		internal ParsedMessage(string fileName, IntPtr handle)
		{
			FileName = fileName;
			Handle = handle;
			Signs = new ParsedSign[0];
		}
	}
}
