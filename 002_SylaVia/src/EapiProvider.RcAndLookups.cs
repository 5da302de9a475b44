using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EApi;
using GarbeVio;
using DravoLio;
using static SylaVia.HeadWrapper;

namespace SylaVia
{
	/// <summary>
	/// Контроллер работы с EAPI (EOS Application Program Interface)
	/// </summary>
	public sealed partial class EapiProvider : BaseProvider, IDeloProvider 
	{
		/// <summary>
		/// Отобразить РК
		/// </summary>
		/// <param name="isn">ISN открываемой РК</param>
		/// <param name="vrk">Вид окна для открытия РК</param>
		public async Task ViewRcAsync(int isn, ViewRcKind vrk)
		{
			await Task.Delay(10);
			var ra = new EOSENVIRONMENTLib.RawData();
			var notifier = new EOSENVIRONMENTLib.Notifications();
			try
			{

				bool oped = false;
				notifier.Notify("w_opendelo", 0, 144, 1);
				Thread.Sleep(1000);

				if (!ra.KeyExists("DELO_OPEN"))
				{
					ra.Clear();
					ra.OpenDELO();
					while (ra.GetKeysCount() == 0)
					{
						await Task.Delay(100);
					}
					oped = true;
				}
				if (oped)
				{
					Thread.Sleep(3000);
				}

				if (ra.KeyExists("DELO_OPEN"))
				{
					if (ra.KeyExists("ISN_OBJ"))
					{
						ra.DropKey("ISN_OBJ");
					}
					ra.PushValue("ISN_OBJ", isn.ToString());
					notifier.Notify("w_opendelo", 0, 148, -1);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Ошибка при открытии РК: " + exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Проверка установлен ли ОИК
		/// </summary>
		/// <returns>true - установлен / false - нет</returns>
		public bool IsDeloInstalled()
		{
			return EosLogic.IsDeloInstalled();
		}

		/// <summary>
		/// Вернуть значение реквизита РК
		/// </summary>
		/// <param name="rcIsn">ISN РК</param>
		/// <param name="arName">API реквизита РК</param>
		/// <returns>Значение реквизита как строку (string)</returns>
		public string GetRcArValue(int rcIsn, string arName)
		{
			return EosLogic.GetAddPropValue(rcIsn, arName);			
		}


		/// <summary>
		/// Получить значение реквизита РК
		/// </summary>
		/// <param name="rcIsn">ISN РК</param>
		/// <param name="arName">API реквизита РК</param>
		/// <returns></returns>
		public async Task<string> GetRcArValueAsync(int rcIsn, string arName)
		{
			if (string.IsNullOrEmpty(arName) || !arName.All(c => char.IsLetterOrDigit(c) || c == '_'))
			{
				return null;
			}
			return await ExecuteScalarAsync<string>($"select {arName} from ar_rc_value where isn_rc={rcIsn}");
		}

		

		/// <summary>
		/// Право на переадресацию для группы документов с определенным ISN
		/// </summary>
		/// <param name="dgIsn">задает значение на уровне группы документов, при создании документов этой группы, у документов будет устанавливаться значение (!), на которое указывает данная запись</param>
		/// <returns>Возвращает истину, если данное право на переадресацию передается для выбранной группы документов</returns>
		public async Task<bool> IsForwardGroupSelectedForDocGroupAsync(int dgIsn)
		{
			int intRet = await SqlQueries.ExecuteScalarAsync<int>($"SELECT COUNT (*) FROM DOC_DEFAULT_VALUE WHERE ISN_DOCGROUP={dgIsn} AND DEFAULT_ID='ISN_CARD_REG_FORWARD_W' AND VALUE=1",
				$"IsForwardGroupSelectedForDocGroupAsync");
			return intRet == 1;
		}

		/// <summary>
		/// Вернуть ИСН основного кабинета основной карточки текущего пользователя
		/// </summary>
		public async Task GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync()
		{
			ExternalLogger.Write($"GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync ...", $"GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync");
			foreach (UserCard card in HeadLink.UserInfo.Card)
			{
				if (card.Main)
				{
					foreach (Cabinet cab in card.CardIndex.Cab)
					{
						EosLogic.CheckObj(cab);
						string valueObject =
							await ExecuteScalarAsync<string>(
								$"SELECT ISN_CABINET FROM USER_CABINET WHERE ISN_CABINET = {cab.Isn} AND ISN_LCLASSIF = {ActiveUser.Isn} AND HOME_CABINET = 1");
						if (string.IsNullOrEmpty(valueObject) == false)
						{
							IsnOfMainCabinetOfMainCardOfCurrentUser = Convert.ToInt32(cab.Isn);
							return;
						}
					}
				}
			}
			ExternalLogger.Write($"GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync ok", $"GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync");
		}

		/// <summary>
		/// Возвращает значение ListKart по arg отдела, в котором она лежит
		/// </summary>
		/// <param name="depIsn">isn дочернего отдела</param>
		public async Task<string> GetKartDepByChildDep(int depIsn)
		{
			return await SqlQueries.GetKartDepByChildDepAsync(depIsn);
		}

		/// <summary>
		/// Вернуть потомков отдела
		/// </summary>
		/// <param name="isn">ISN отдела</param>
		public async Task<Department_CL[]> GetDepartmentChildsAsync(int isn)
		{
			string sqlChild = $"select ISN_NODE, IS_NODE, ISN_HIGH_NODE, CARD_FLAG, CLASSIF_NAME, DUE, weight from department where isn_high_node={isn}";
			DataTable dtbl;
			dynamic execResultChild = await ExecuteDynamicAsync(sqlChild);
			dtbl = execResultChild;
			var arr = new Department_CL[dtbl.Rows.Count];

			for (int index = 0; index < dtbl.Rows.Count; index++)
			{
				DataRow dr = dtbl.Rows[index];
				int isnNode = Convert.ToInt32(dr["ISN_NODE"]);
				bool isNode = Convert.ToBoolean(dr["IS_NODE"]);
				string isnHighStr = Convert.ToString(dr["ISN_HIGH_NODE"]);
				int? isnHigh = null;
				if (int.TryParse(isnHighStr, out var i))
				{
					isnHigh = i;
				}
				string cardFlag = Convert.ToString(dr["CARD_FLAG"]);
				string classifName = Convert.ToString(dr["CLASSIF_NAME"]);
				string due = Convert.ToString(dr["DUE"]);
				int weight = Convert.ToInt32(dr["weight"]);
				var item = new Department_CL(isnNode, due, isnHigh, isNode, cardFlag, classifName, weight);
				arr[index] = item;
			}
			return arr;
		}

		public async Task<bool> IsRcContainsArAsync(int rcIsn, string apiName)
		{
			await Task.Delay(10);
			try
			{
				if(string.IsNullOrEmpty(apiName))
				{
					throw new ArgumentNullException(nameof(apiName));
				}

				var rc = EosLogic.GetRc(rcIsn);
				if (rc == null)
				{
					string msg = $"РК с isn {rcIsn} удалена либо нет доступа";
					ExternalLogger.WriteWithIgnore($"{nameof(IsRcContainsArAsync)} {rcIsn}: {msg}", nameof(IsRcContainsArAsync));
					throw new Exception(msg);
				}
				if (rc.AddProps is AddPropCollection arColl)
				{
					foreach (AddProp ar in arColl)
					{
						string curArVal = Convert.ToString(ar.APIName);
						ExternalLogger.WriteWithIgnore(
							$"{nameof(IsRcContainsArAsync)} {rcIsn}: to find: {apiName}, in rc:{curArVal}",
							nameof(IsRcContainsArAsync));
						if (apiName.Equals(curArVal, StringComparison.OrdinalIgnoreCase))
						{
							ExternalLogger.WriteWithIgnore($"{nameof(IsRcContainsArAsync)} {rcIsn}: ok", nameof(IsRcContainsArAsync));
							return true;
						}
					}
				}
				ExternalLogger.WriteWithIgnore($"{nameof(IsRcContainsArAsync)} {rcIsn}: ne ok", nameof(IsRcContainsArAsync));
			}
			catch (Exception ex)
			{
				try
				{
					ExternalLogger.WriteWithIgnore(ex.Message, nameof(IsRcContainsArAsync));
				}
				catch { }
			}
			return false;
		}

		public async Task<EdRcOut> GetEdRcOutAsync(int rcIsn)
		{
			await Task.Delay(10);
			return EosLogic.GetEdRcOut(rcIsn);
		}

		/// <summary>
		/// файл с определенным ИСН в РК с определенным ИСН содержит контент
		/// </summary>
		public async Task<bool> FileContentExistsAsync(int rcIsn, int fileIsn)
		{
			await Task.Delay(10);
			dynamic rc = EosLogic.GetRc(rcIsn);
			foreach (Files file in rc.Files)
			{
				if (file.Isn == fileIsn)
					if (file.Contents is DBNull)
						return false;
					else
						return true;
			}

			return false;
		}

		/// <summary>
		/// На основе конкретных условий получаем список организаций
		/// </summary>
		/// <param name="condition">Условие</param>
		/// <param name="searchText">Искать</param>
		/// <param name="ignoreContacts">Не искать контакты</param>
		public async Task<List<OrganizModel>> GetOrganizationListAsync(SearchCondition condition, string searchText, bool ignoreContacts = false)
		{
			return await SqlQueries.GetOrganizationListAsync(condition, searchText, ignoreContacts);
		}

		/// <summary>
		/// На основе конкретных условий получаем список организаций
		/// </summary>
		/// <param name="logger">Логгер</param>
		/// <param name="condition">Условие</param>
		/// <param name="searchText">Искать</param>
		/// <param name="ignoreContacts">Не искать контакты</param>
		/// <param name="callerMemberName">Если не указывать параметр, подставится автоматически по имени метода собрав который был вызван данный метод</param>
		public async Task<List<OrganizModel>> GetOrganizationListV2Async(
			IEdLogger logger, SearchCondition condition, string searchText, bool ignoreContacts, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
		{ 
			logger?.Write($"{nameof(GetOrganizationListAsync)}/{condition}/'{searchText}'...", callerMemberName);
			List<OrganizModel> resultList = await SqlQueries.GetOrganizationListAsync(condition, searchText, ignoreContacts);
			logger?.Write($"{nameof(GetOrganizationListAsync)}/{condition} найдено:\r\n{string.Join<string>("\r\n", resultList.Select(x => x.GetShortInfo()))}",
				callerMemberName);
			return resultList;
		}

		/// <summary>
		/// Находим валовой номер записи, если для нее установлено разрешено на переадресацию
		/// </summary>
		/// <param name="docGroupIsn"> ИСН группы документов РК </param>
		/// <returns></returns>
		public async Task<int> GetRightForwardRecord(int docGroupIsn)
		{
			try
			{
				return Convert.ToInt32(await SqlQueries.ExecuteScalarAsync(
					$"SELECT COUNT (*) FROM DOC_DEFAULT_VALUE WHERE ISN_DOCGROUP={docGroupIsn} AND DEFAULT_ID='FORWARD_WHO_W' AND VALUE=1", "GetRightForwardRecord"));
			}
			catch
			{
				return 0;
			}
		}
	}
}
