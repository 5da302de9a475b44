using GarbeVio;
using GrafProv.Request;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace SylaVia.GraphQL
{
	/// <summary>
	/// Класс подключения к CoreHost через GraphQL
	/// </summary>
	[Obsolete("Merge with corehost as sealed")]
	public sealed class CoreHostV2 : IDisposable
	{
		#region === Свойства и поля ===

		/// <summary>
		/// Признак успешного авторизации
		/// </summary>
		private bool _logged;
		/// <summary>
		/// Базовый url обращения к CoreHost (без строки подключения к базе данных)
		/// </summary>
		internal string BaseUrl;
		/// <summary>
		/// Полный адрес Url входа
		/// </summary>
		private string _loginUrl;
		/// <summary>
		/// Полный адрес Url выхода
		/// </summary>
		private string _logoutUrl;
		/// <summary>
		/// Полный адрес Url запроса
		/// </summary>
		internal string QueryUrl;

		/// <summary>
		/// Адрес сайта авторизации
		/// </summary>
		internal string SrvAuthLoginUrl { get; private set; }
		/// <summary>
		/// Адрес GraphiQL
		/// </summary>
		internal string SrvGraphiQLUrl { get; private set; }

		/// <summary>
		/// Последний подключившийся пользователь
		/// </summary>
		internal string _lastUser;
		/// <summary>
		/// Последний пароль подключившегося пользователя
		/// </summary>
		internal SecureString _lastPass;

		/// <summary>
		/// Кастомный <see cref="HttpClient"/>
		/// </summary>
		private HttpClient _customClient = null;

		/// <summary>
		/// Объект <see cref="HttpClient"/> для обращения к CoreHost
		/// </summary>
		internal HttpClient CustomClient
		{
			get
			{
				if (_customClient == null)
				{
					_customClient = new HttpClient();
				}
				return _customClient;
			}
		}
		#endregion

		#region === Конструктор и диструктор

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="sourceUrlStr">Адрес сервера с протоколом https:// или без него</param>
		public CoreHostV2(string sourceUrlStr)
		{
			if (string.IsNullOrEmpty(sourceUrlStr))
			{
				throw new ArgumentNullException(nameof(sourceUrlStr));
			}

			StringBuilder sb = new StringBuilder();
			if (!sourceUrlStr.StartsWithIgnoreCase("https://"))
			{
				sb.Append("https://");//Обязательно добавляем защищенное подключение
			}
			sb.Append(sourceUrlStr.Trim());
			if (!sourceUrlStr.EndsWith("/"))
			{
				sb.Append("/");
			}

			BaseUrl = sb.ToString();
			_loginUrl = BaseUrl + "CoreHost/identity/api/login/";
			_logoutUrl = BaseUrl + "CoreHost/identity/api/logout/";
			QueryUrl = BaseUrl + "CoreHost/gql/query";
			SrvAuthLoginUrl = BaseUrl; //Для совместимости
			SrvGraphiQLUrl = BaseUrl + "CoreHost/graphiql/"; //Для совместимости
		}

		/// <summary>
		/// Закрытие подключения, все указатели обнуляются, а связь (если есть) разрывается
		/// </summary>
		public async void Dispose()
		{
			try
			{
				await LogoutAsync();
			}
			catch { }

			_customClient?.Dispose();
			_customClient = null;
			BaseUrl = null;
			_loginUrl = null;
			_logoutUrl = null;
			QueryUrl = null;
			_lastUser = null;
			_lastPass = null;
			SrvAuthLoginUrl = null;
			SrvGraphiQLUrl = null;
		}
		#endregion

		#region === Внутренние функции ===

		/// <summary>
		/// Безопасная отправка запроса в CoreHost
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request)
		{
			return await CustomClient.SendAsync(request);
		}
		#endregion

		#region === Открытие связи с CoreHost ===

		/// <summary>
		/// Авторизация с верификацией профиля
		/// </summary>
		/// <param name="user">Логин</param>
		/// <param name="pass">Пароль</param>
		/// <returns></returns>
		public async Task LoginExtendedAsync(string user, string pass)
		{
			await LoginAsync(user, pass);

			//Теперь проверяем, что этим пользователям разрешено работать в выбранной программе.
			string query =
				"{" +
					"getCurrentUserCl{" +
						"isnLclassif " +
						"classifName " +
						"surnamePatron " +
						"note " +
						"userCards{" +
							"isnLclassif " +
							"due " +
							"homeCard " +
							"funclist " +
						"homeCard" +
						"}" +
					"}" +
				"}";
			dynamic response = await ExecuteAsync(query);
			string lCl = response.data.getCurrentUserCl.isnLclassif;
			string lName = response.data.getCurrentUserCl.classifName;
			string surnamePatron = response.data.getCurrentUserCl.surnamePatron;
			string note = response.data.getCurrentUserCl.note;

			int cnt = response.data.getCurrentUserCl.userCards.Count;
			SimpleCard homeCard = null;
			for (int i = 0; i < cnt; i++)
			{
				dynamic s = response.data.getCurrentUserCl.userCards[i];
				string due = (string)s.due;
				SimpleCard x = await GetSimpleCardAsync(due);
				if (s.homeCard == "1")
				{
					homeCard = x;
					break;
				}
			}

			CardModel[] avalableCards = await GetAvailableCardsAsync(response);

			IEnumerable<string> coll = avalableCards.Where(a => a.PermissionsG.Contains(FuncList._22_Отправка_по_СДС)).Select(a => "\t" + a.Name);
			ShowSuccessConnectionMessage(AppTag.MELVILIA_SO, "Подключение к СЭД", lName, surnamePatron, note,
				homeCard?.CardName, coll.ToList());
		}

		/// <summary>
		/// Показ сведений о подключившемся пользователе, чтобы заранее
		/// убедиться, что подключение выполнено к нужной СЭД
		/// </summary>
		/// <param name="appTag"></param>
		protected void ShowSuccessConnectionMessage(AppTag appTag, string title, string login,
			string fio, string dep, string card, List<string> availableCardList)
		{
			string perm = "Децентрализованная отправка документов";

			string availableCardsString = "ОТСУТСТВУЮТ";
			if (availableCardList.Count > 0)
			{
				availableCardsString = string.Join(";\r\n\t", availableCardList);
			}

			EdMessageBox.ShowInfo(
				"Сведения о пользователе:" + "\r\n" +
				"\r\n" +
				"Логин: " + login + "\r\n" +
				"ФИО: " + fio + "\r\n" +
				"Подразделение: " + dep + "\r\n" +
				"Главная картотека: " + card + "\r\n" +
				"Картотеки с правом '" + perm + "':" + "\r\n" +
				"\t" + availableCardsString + ".",
				title);
		}

		/// <summary>
		/// Картотеки текущего пользователя с их правами
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		private async Task<CardModel[]> GetAvailableCardsAsync(dynamic obj)
		{
			int cnt = obj.data.getCurrentUserCl.userCards.Count;
			List<CardModel> cards = new List<CardModel>();
			for (int i = 0; i < cnt; i++)
			{
				dynamic s = obj.data.getCurrentUserCl.userCards[i];

				string due = s.due;

				SimpleCard x = await GetSimpleCardAsync(due);
				if (x == null)
					continue;

				CardModel p = new CardModel(x.Isn, x.Due, x.CardName, s.homeCard);

				string funclist = Convert.ToString(s.funclist);
				Dictionary<FuncList, bool> funcs = GrafProvider.ParseFuncList(funclist);
				p._permissionsG = funcs.Where(kv => kv.Value).Select(kv => kv.Key).ToArray();
				p._permissions = new CardPermission[p._permissionsG.Length];
				for (int j = 0; j < p._permissions.Length; j++)
				{
					if (p._permissionsG[j] != FuncList._22_Отправка_по_СДС)
					{
						p._permissions[j] = GrafProvider.GetPermission(p._permissionsG[j]);
					}
				}

				cards.Add(p);
			}

			return cards.ToArray();
		}

		/// <summary>
		/// Получение данных по картотеке
		/// </summary>
		/// <param name="due"></param>
		/// <returns></returns>
		public async Task<SimpleCard> GetSimpleCardAsync(string due)
		{
			string query = "{getDepartment(due:" + JsonConvert.ToString(due ?? string.Empty) + "){isnNode,due,cardName}}";
			dynamic response = await ExecuteAsync(query);

			if (response.data.getDepartment != null)
			{
				return new SimpleCard(response.data.getDepartment.isnNode, response.data.getDepartment.due, response.data.getDepartment.cardName);
			}
			return null;
		}

		/// <summary>
		/// Авторизация пользователя в CoreHost
		/// </summary>
		/// <param name="user">Логин пользователя</param>
		/// <param name="pass">Пароль</param>
		/// <returns></returns>
		public async Task LoginAsync(string user, string pass)
		{
			_logged = false;
			_lastUser = user;
			_lastPass = new NetworkCredential("", pass).SecurePassword;

			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _loginUrl);

			string strContent = JsonConvert.SerializeObject(new LoginRequest(user, pass), Newtonsoft.Json.Formatting.Indented);
			request.Content = new StringContent(strContent, Encoding.UTF8, "application/json");
			var response = await SendRequestAsync(request);
			string strResponseContent = await response.Content.ReadAsStringAsync();

			switch (response.StatusCode)
			{
				case HttpStatusCode.OK:
					_logged = true;
					break;
				case HttpStatusCode.InternalServerError: //Сервер не запущен или CoreHost не опубликован (500)
				case HttpStatusCode.ServiceUnavailable: //Сервер не опубликован (503)
					throw new Exception(string.IsNullOrEmpty(strResponseContent) ? response.ReasonPhrase : response.ReasonPhrase + "\r\n" + strResponseContent);
				default:
					string rez = strResponseContent;
					try
					{
						var v = JToken.Parse(strResponseContent).SelectToken("Message");
						if (v != null)
						{
							var message = v.Value<string>();
							if (!string.IsNullOrEmpty(message))
							{
								rez = message;
							}
						}
					}
					catch
					{
					}
					throw new Exception(rez);
			}
		}

		/// <summary>
		/// Выход пользователя из CoreHost
		/// </summary>
		/// <returns></returns>
		internal async Task LogoutAsync()
		{
			if (!_logged)
			{
				return;
			}
			if (string.IsNullOrEmpty(_logoutUrl))
			{
				return;
			}

			var request = new HttpRequestMessage(HttpMethod.Post, _logoutUrl);

			var response = await SendRequestAsync(request);

			string strResponseContent = await response.Content.ReadAsStringAsync();
			switch (response.StatusCode)
			{
				case HttpStatusCode.OK:
					break;
				case HttpStatusCode.Unauthorized: //авторизация не пройдена
					throw new Exception(response.StatusCode.ToString());
				default:
					throw new Exception($"{response.StatusCode}: {strResponseContent}");
			}
		}

		/// <summary>
		/// Выполнить запрос graphQL
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public async Task<dynamic> ExecuteAsync(string query)
		{
			QueryContainer qc = new QueryContainer(query);
			QueryExecutionResponse rezult = await ExecuteInternalAsync(qc);
			return rezult.Obj;
		}


		/// <summary>
		/// Выполнить запрос graphQL
		/// </summary>
		/// <param name="qc"></param>
		/// <param name="urlParameters">Дополнительные параметры url</param>
		/// <returns></returns>
		internal async Task<QueryExecutionResponse> ExecuteInternalAsync(QueryContainer qc, string urlParameters = null)
		{
			string strContent = JsonConvert.SerializeObject(qc, Newtonsoft.Json.Formatting.None);

			string url = string.IsNullOrEmpty(urlParameters) ? QueryUrl : QueryUrl + "/?" + urlParameters;
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
			request.Content = new StringContent(strContent, Encoding.UTF8, "application/json");
			var watch = System.Diagnostics.Stopwatch.StartNew(); //для мониторинга скорости запроса
			var response = await SendRequestAsync(request);
			watch.Stop();
			string strResponseContent = await response.Content.ReadAsStringAsync();

			switch (response.StatusCode)
			{
				case HttpStatusCode.OK:
					return new QueryExecutionResponse(response.StatusCode, strResponseContent, watch.ElapsedMilliseconds);
				case HttpStatusCode.BadRequest://неверный вид query
				case HttpStatusCode.InternalServerError:
					throw new Exception(strResponseContent);
				case HttpStatusCode.Forbidden://не верные параметры url
				case HttpStatusCode.ServiceUnavailable:
					throw new System.UnauthorizedAccessException(strResponseContent);
				default:
					throw new Exception(string.Format("Обработка {0} не реализована", response.StatusCode));
			}
		}
		#endregion
	}
}
