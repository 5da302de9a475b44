/*
 * Holds the state shared by concrete providers: the user's available cards, specific parameters,
 * permissions, connection identity and database details. The constructor starts the card array and
 * parameter dictionary empty rather than null. Subclasses validate login input with
 * CheckLoginParamsCount and record the user and server with SetConnectedAs.
 * ShowSuccessConnectionMessage shows user details only after AllowShowSuccessConnectionMessage has
 * armed it. The static version check reads the first two dotted numbers of a version string and
 * compares them with 15.3.
 */
using GarbeVio;
using EdModels;
using BraroRa;
using System;
using System.Collections.Generic;

namespace SylaVia
{
	///<summary>Базовый класс для провайдера СЭД</summary>
	public abstract class BaseProvider
	{
		internal CardModel[] _AvailableCards;

		internal Dictionary<SpecificParamKind, string> _SpecificParams;

		internal bool _AllowShowSuccessConnectionMessage;

		internal DateTime _ServerToDay;

		internal bool _IsDBVerGreaterThan15_3;

		protected BaseProvider()
		{
			_SpecificParams = new Dictionary<SpecificParamKind, string>();
			_AvailableCards = new CardModel[0];
		}

		///<summary>ИСН Главного кабинета; поле заполняется при LogIn</summary>
		public int IsnOfMainCabinetOfMainCardOfCurrentUser { get; protected set; }

		///<summary>Если true - пересортировка согласно SED_WEIGHT внутри групп карточек</summary>
		public bool SortDocGroupsBySedWeight { get; set; }

		public LoggedUser? ActiveUser { get; internal set; }

		public string? ConnectedAs { get; internal set; }

		public CardModel[] AvailableCards => _AvailableCards;

		public Dictionary<SpecificParamKind, string> SpecificParams => _SpecificParams;

		public AuthKindEnum AuthKind { get; internal set; }

		internal UserPermission[] _userPermissions = new UserPermission[0];

		public UserPermission[] UserPermissions => _userPermissions;

		protected List<SedListItem>? SedListItems { get; set; }

		public void AllowShowSuccessConnectionMessage() => _AllowShowSuccessConnectionMessage = true;

		/// <summary>
		/// Throws a plain Exception naming both counts, so a call expecting 3 values that receives
		/// 5 stops before any login work starts.
		/// </summary>
		protected void CheckLoginParamsCount(int expectedLen, string[] values)
		{
			if (values.Length != expectedLen)
				throw new Exception("Ожидается " + expectedLen + " параметров, поступило " + values.Length);
		}

		protected void ShowSuccessConnectionMessage(AppTag appTag
			, string title
			, string login
			, string fio
			, string dep
			, string card
			, List<string> availableCardList)
		{
			// The flag is set only by AllowShowSuccessConnectionMessage and cleared at the end, so
			// each arming produces at most one message box.
			if (!_AllowShowSuccessConnectionMessage)
				return;

			string operaName;
			// MELVILIA_AIS gets its own operation label; for any other tag the label depends on
			// whether AuthKind is WebGrafQL.
			if (appTag == AppTag.MELVILIA_AIS)
				operaName = "Опись дел";
			else
				operaName = AuthKind == AuthKindEnum.WebGrafQL
					? "Децентрализованная отправка документов"
					: "Отметка отправки документов";

			string strCardList = "ОТСУТСТВУЮТ";
			// With no cards the placeholder text stays; otherwise entries are joined one per
			// tab-indented line, e.g. ["A","B"] gives "A;\r\n\tB".
			if (availableCardList.Count > 0)
			{
				strCardList = String.Join(";\r\n\t", availableCardList);
			}

			EdMessageBox.ShowInfo("Сведения о пользователе:\r\n\r\n"
				+ "Логин: " + login + "\r\n"
				+ "ФИО: " + fio + "\r\n"
				+ "Подразделение: " + dep + "\r\n"
				+ "Главная картотека: " + card + "\r\n"
				+ "Картотеки с правом '" + operaName + "':\r\n\t" + strCardList + ".",
				title);

			_AllowShowSuccessConnectionMessage = false;
		}

		protected void SetConnectedAs(string isn, string login, string fio, string department
			, string server, string owner)
		{
			ActiveUser = new LoggedUser(isn, login, fio, department);
			// For fio "F" and login "L" this gives "Connected as: F [L]".
			ConnectedAs = "Connected as: " + fio + " [" + login + "]";

			DB_SERVER = server;
			DB_OWNER = owner;
		}

		///<summary>Возвращает сервер базы данных активного коннекта</summary>
		public string? DB_SERVER { get; set; }

		///<summary>Возвращает owner базы данных активного коннекта</summary>
		public string? DB_OWNER { get; set; }

		///<summary>Возвращает версию базы данных активного коннекта</summary>
		public string? DB_VERSION { get; set; }

		public static bool IsDBVerIsGreaterThan15_3(string ver)
		{
			ExternalLogger.Write("IsDBVerIsGreaterThan15_3 ... ", "IsDBVerIsGreaterThan15_3");

			AppVersionInfo ExpectedVer = new AppVersionInfo(15, 3);
			// Empty parts are dropped, so "15..4" still yields two parts; a part that fails
			// TryParse counts as 0, so "x.5" compares as 0.5, and "15.4.1" compares as 15.4. A
			// string with fewer than two parts, such as "15", returns false.
			string[] array = ver.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
			if (array.Length >= 2)
			{
				int.TryParse(array[0], out int num);
				int.TryParse(array[1], out int num2);
				AppVersionInfo dbVersion = new AppVersionInfo(num, num2);
				ExternalLogger.Write("IsDBVerIsGreaterThan15_3 ok ", "IsDBVerIsGreaterThan15_3");
				return dbVersion.IsNewerThanOrEqual(ExpectedVer);
			}

			ExternalLogger.Write("IsDBVerIsGreaterThan15_3 ok ", "IsDBVerIsGreaterThan15_3");
			return false;
		}

		public DateTime ServerToDay => _ServerToDay;

		public bool IsDBVerGreaterThan15_3 => _IsDBVerGreaterThan15_3;
	}
}
