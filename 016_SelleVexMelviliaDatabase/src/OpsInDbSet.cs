using System;
using System.Linq;
using System.Runtime.CompilerServices;

using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.Loggers;
using SelleVex.Parameters;

namespace SelleVex.MelviliaDatabase
{
  /// <summary>
  /// Параметры приложения, загружаемые из БД
  /// </summary>
  public sealed class OpsInDbSet
  {

    #region Свойства

    /// <summary>
    /// Строка соединения с БД
    /// </summary>
    string _curConStr;

    #endregion

    #region Методы

    public void SetConnectionString(string curConStr)
      => _curConStr = curConStr;

    public void SetConnectionString(string server, string database, string user, string pwd)
      => _curConStr = new System.Data.Common.DbConnectionStringBuilder { { "Data Source", server }, { "Initial Catalog", database }, { "User ID", user }, { "Password", pwd } }.ConnectionString;

    public StoredSettings GetSS([CallerMemberName]string callerMemberName = "")
    {
      StoredSettings ret = null;
      if (string.IsNullOrEmpty(_curConStr))
        return ret;//Это на случай отсутсвия базы и при этом неправильных настроек подключения к базе. Иначе будет исключение.

      try
      {
        using (var ctx = new MelviliaDatabaseContext(null, null, _curConStr))
        {
          ctx.Faster();
          var it = ctx.System_Items.FirstOrDefault();
          if (it == null)
          {
            it = new System_Item();
            ctx.System_Items.Add(it);
            ctx.SaveChanges();
          }

          ret = new StoredSettings();
          ret.ApkUrl = it.AisMvUrl ?? "";
          ret.ApkLogin = it.AisMvLogin ?? "";
          ret.ApkPassword = it.AisMvPassword ?? "";
          ret.ApkLoginPassPair = GetApkLoginPassPair(ret.ApkLogin, ret.ApkPassword);

          ret.ConnectionTimeoutMin = it.ConnectionTimeoutMin;
          ret.GetPackagesIntervalSec = it.GetPackagesIntervalSec;
          ret.EnableInFilesConvertation = it.EnableInFilesConvertation;
          ret.AttachFilesConvertation = it.AttachFilesConvertation;
          ret.SendAlias = it.SendAlias;
          ret.SendAliasToOrg = it.SendAliasToOrg;

          ret.DeliveryKindOaisName = it.DeliveryKindOaisName ?? "";
          ret.DeliveryKindOaisIsn = it.DeliveryKindOaisIsn;

          ret.FirstOaisAutoRegistrationCardName = it.OaisAutoRegistrationCardName ?? "";
          ret.FirstOaisAutoRegistrationCardCode = it.OaisAutoRegistrationCardCode ?? "";
          ret.FirstOaisAutoRegistrationDocGroupName = it.OaisAutoRegistrationDocGroupName ?? "";
          ret.FirstOaisAutoRegistrationDocGroupCode = it.OaisAutoRegistrationDocGroupCode ?? "";
          //
          ret.SecondOaisAutoRegistrationCardName = it.SecondOaisAutoRegistrationCardName ?? "";
          ret.SecondOaisAutoRegistrationCardCode = it.SecondOaisAutoRegistrationCardCode ?? "";
          ret.SecondOaisAutoRegistrationDocGroupName = it.SecondOaisAutoRegistrationDocGroupName ?? "";
          ret.SecondOaisAutoRegistrationDocGroupCode = it.SecondOaisAutoRegistrationDocGroupCode ?? "";

          ret.OaisEnableManualRegistration = it.OaisEnableManualRegistration;
          ret.ShowOaisAlerts = it.ShowOaisAlerts;

          ret.SpecialSelectedApName = it.SpecialSelectedApName ?? "";
          ret.SpecialSelectedApSmdoCode = it.SpecialSelectedApSmdoCode ?? "";

          ret.IsSendToAdmin = LicenseChecker.Contains_OAIS_ANY ? it.IsSendToAdmin : false;
          ret.AdminEmailFrom = it.AdminEmailFrom ?? "";
          ret.AdminEmailLogin = it.AdminEmailLogin ?? "";
          ret.AdminEmailPassword = SettingsLogic.DecryptString(it.AdminEmailPassword);
          ret.AdminServerSmtp = it.AdminServerSmtp ?? "";
          ret.AdminServerSmtpPort = it.AdminServerSmtpPort == 0 ? 25 : it.AdminServerSmtpPort;
          ret.AdminServerPop = it.AdminServerPop ?? "";
          ret.AdminServerPopPort = it.AdminServerPopPort == 0 ? 110 : it.AdminServerPopPort;
          ret.AdminEmailServerSmdoTo = it.AdminEmailServerSmdoTo ?? "";
        }
      }
      catch (Exception ex)
      {
        TraceLogger.Instance.Write($"{callerMemberName}: Ошибка при получении настроек из БД: {ex.GetRootException()}", "GetSS");
      }

      return ret;
    }

    /// <summary>
    /// Есть ли входящие файлы для конвертации
    /// </summary>
    public FilesConvertationType EnableInFilesConvertation
      => GetSysItemValue<FilesConvertationType>();

    /// <summary>
    /// Статус элементов для конвертации
    /// </summary>
    public AttachFilesType AttachFilesConvertation
      => GetSysItemValue<AttachFilesType>();

    /// <summary>
    /// Признак отправки псевдонима
    /// </summary>
    public SendAliasType ShouldSendAlias
      => GetSysItemValue<SendAliasType>("SendAlias");

    /// <summary>
    /// Организации, участвующие в отправке псевдонимов
    /// </summary>
    public string SendAliasOrgs
      => GetSysItemValue<string>("SendAliasToOrg");

    #region Доступ к хранимым параметрам приложения

    /// <summary>
    /// Адрес ПП АПК СМДО
    /// </summary>
    public string ApkUrl
      => GetSysItemValue<string>("AisMvUrl") ?? "";

    public string ApkLogin
      => GetSysItemValue<string>("AisMvLogin") ?? "";

    public string ApkPassword
      => GetSysItemValue<string>("AisMvPassword") ?? "";

    /// <summary>
    /// ApkLogin:ApkPassword в кодировке BASE64
    /// </summary>
    public string ApkLoginPassPair
      => GetApkLoginPassPair(ApkLogin, ApkPassword);

    /// <summary>
    /// Таймаут подключения в минутах
    /// </summary>
    public int ConnectionTimeoutMin
    {
      get
      {
        int? val = GetSysItemValue<int?>();
        if (val == null)
          return  50; //По умолчанию - 50 мин
        else if(val.Value < 50 || val.Value > 1440)
          return  50; //По умолчанию - 50 мин
        else
          return val.Value;
      }
    }

    /// <summary>
    /// Интервал получения пакетов СМДО
    /// </summary>
    public int GetPackagesIntervalSec()
    {
      if (AppCommandArgs.Kipp)
        return 5;

      int? val = GetSysItemValue<int?>();
      if (val == null)
        return 180; //По умолчанию - 3 мин
      else if (val.HasValue && val.Value < 180)//По ТЗ необходимо не реже чем 1 раз в 3 мин
        return 180; //По умолчанию - 3 мин
      else
        return val.Value;
    }


    /// <summary>
    /// Категория доставки по ОАИС
    /// </summary>
    public string DeliveryKindOaisName
      => GetSysItemValue<string>() ?? "";

    /// <summary>
    /// ISN категории доставки по ОАИС
    /// </summary>
    public int DeliveryKindOaisIsn
    {
      get
      {
        var ret = GetSysItemValue<int?>();
        return ret ?? 0;
      }
    }

    #region Устаревшие
    /// <summary>
    /// Карта регистрации входящих (ОАИС)
    /// </summary>
    public string FirstOaisAutoRegistrationCardName
      => GetSysItemValue<string>("OaisAutoRegistrationCardName") ?? "";

    /// <summary>
    /// Карта регистрации входящих (ОАИС)
    /// </summary>
    public string FirstOaisAutoRegistrationCardCode
      => GetSysItemValue<string>("OaisAutoRegistrationCardCode") ?? "";

    /// <summary>
    /// Признак группы входящих (ОАИС)
    /// </summary>
    public string FirstOaisAutoRegistrationDocGroupName
      => GetSysItemValue<string>("OaisAutoRegistrationDocGroupName") ?? "";

    /// <summary>
    /// Код признака группы входящих (ОАИС)
    /// </summary>
    public string FirstOaisAutoRegistrationDocGroupCode
      => GetSysItemValue<string>("OaisAutoRegistrationDocGroupCode") ?? "";

    /// <summary>
    /// Карта регистрации исходящих (ОАИС)
    /// </summary>
    public string SecondOaisAutoRegistrationCardName
      => GetSysItemValue<string>("SecondOaisAutoRegistrationCardName") ?? "";

    /// <summary>
    /// Код карты регистрации исходящих (ОАИС)
    /// </summary>
    public string SecondOaisAutoRegistrationCardCode
      => GetSysItemValue<string>("SecondOaisAutoRegistrationCardCode") ?? "";

    /// <summary>
    /// Признак группы исходящих (ОАИС)
    /// </summary>
    public string SecondOaisAutoRegistrationDocGroupName
      => GetSysItemValue<string>("SecondOaisAutoRegistrationDocGroupName") ?? "";

    /// <summary>
    /// Код признака группы исходящих (ОАИС)
    /// </summary>
    public string SecondOaisAutoRegistrationDocGroupCode
      => GetSysItemValue<string>("SecondOaisAutoRegistrationDocGroupCode") ?? "";

    #endregion

     /// <summary>
    /// Признак использования ручной регистрации (ОАИС)
    /// </summary>
    public  bool OaisEnableManualRegistration
    {
      get
      {
        var ret = GetSysItemValue<bool?>();
        return ret != null && ret.Value;
      }
    }

    /// <summary>
    /// Признак вывода сообщений ОАИС
    /// </summary>
    public bool ShowOaisAlerts
    {
      get
      {
        var ret = GetSysItemValue<bool?>();
        return ret != null && ret.Value;
      }
    }

    /// <summary>
    /// Наименование АП (ОАИС)
    /// </summary>
    public string SpecialSelectedApName
      => GetSysItemValue<string>() ?? "";

    /// <summary>
    /// Код СМДО АП (ОАИС)
    /// </summary>
    public string SpecialSelectedApSmdoCode
      => GetSysItemValue<string>() ?? "";

    #region Автоматическая отправка писем

    /// <summary>
    /// Признак автоматической отправки ошибок обработки входящих файлов на отдельный адрес
    /// </summary>
    public bool IsSendToAdmin
    {
      get
      {
        if (!LicenseChecker.Contains_OAIS_ANY)
          return false;

        var ret = GetSysItemValue<bool?>();
        return ret != null && ret.Value;
      }
    }

    /// <summary>
    /// Отправитель для уведомлений администратору
    /// </summary>
    public string AdminEmailFrom
      => GetSysItemValue<string>() ?? "";

    /// <summary>
    /// Логин для уведомлений администратору
    /// </summary>
    public string AdminEmailLogin
      => GetSysItemValue<string>() ?? "";

    /// <summary>
    /// Пароль для уведомлений администратору
    /// </summary>
    public string AdminEmailPassword
    {
      get
      {
        var val = GetSysItemValue<string>();
        return val == null ? "" : SettingsLogic.DecryptString(val);
      }
    }

    /// <summary>
    /// Сервер SMTP
    /// </summary>
    public string AdminServerSmtp
      => GetSysItemValue<string>() ?? "";

    /// <summary>
    /// Порт сервера SMTP
    /// </summary>
    public int AdminServerSmtpPort
    {
      get
      {
        var val = GetSysItemValue<int?>();
        return val == null || val.Value == 0 ? 25 : val.Value;
      }
    }

    /// <summary>
    /// Сервер POP
    /// </summary>
    public string AdminServerPop
      => GetSysItemValue<string>() ?? "";

    /// <summary>
    /// Порт сервера POP
    /// </summary>
    public int AdminServerPopPort
    {
      get
      {
        var val = GetSysItemValue<int?>();
        return val == null || val.Value == 0 ? 110 : val.Value;
      }
    }

    /// <summary>
    /// Адрес получателя (СЭД) для уведомлений администратору
    /// </summary>
    public string AdminEmailServerSmdoTo
      => GetSysItemValue<string>() ?? "";

    #endregion

    #endregion

    /// <summary>
    /// ApkLogin:ApkPassword в кодировке BASE64
    /// </summary>
    /// <param name="login"></param>
    /// <param name="pass"></param>
    public string GetApkLoginPassPair(string login, string pass)
    {
      string val = (login ?? string.Empty) + ":" + (pass ?? string.Empty);
      var bytes = val.ConvertToByteArray();
      return bytes.ConvertToBase64String();
    }

    T GetSysItemValue<T>([CallerMemberName]string propName = "")
    {
      try
      {
        if (!string.IsNullOrEmpty(_curConStr))
        {
          using (var ctx = new MelviliaDatabaseContext(null, null, _curConStr))
          {
            ctx.Faster();
            var ret = ctx.System_Items.FirstOrDefault();
            if (ret != null)
              return ret.GetPropVal<T>(propName);
          }
        }
      }
      catch (Exception ex)
      {
        TraceLogger.Instance.Write($"{propName}: Ошибка при получении настроек из БД: {ex.GetRootException()}", "GetSysItemValue");
      }

      return default(T);
    }

    #endregion
  }

  /// <summary>
  /// Зафиксированные параметры приложения, загружаемые из БД
  /// </summary>
  public sealed class StoredSettings
  {
    /// <summary>
    /// ApkLogin:ApkPassword в кодировке BASE64
    /// </summary>
    public string ApkLoginPassPair { get; set; }

    /// <summary>
    /// Адрес ПП АПК СМДО
    /// </summary>
    public string ApkUrl { get; set; }

    public string ApkLogin { get; set; }

    public string ApkPassword { get; set; }

    /// <summary>
    /// Таймаут подключения в минутах
    /// </summary>
    public int ConnectionTimeoutMin
    {
      get
      {
        if (_ConnectionTimeoutMin == 0)
          return 50; //По умолчанию - 50 мин
        else if (_ConnectionTimeoutMin < 50 || _ConnectionTimeoutMin > 1440)
          return 50; //По умолчанию - 50 мин
        else
          return _ConnectionTimeoutMin;
      }
      set { _ConnectionTimeoutMin = value; }
    }
    int _ConnectionTimeoutMin;

    /// <summary>
    /// Интервал получения пакетов СМДО
    /// </summary>
    public int GetPackagesIntervalSec
    {
      get
      {
        if (AppCommandArgs.Kipp)
          return 5;
        else if (_GetPackagesIntervalSec == 0)
          return 180; //По умолчанию - 3 мин
        else if (_GetPackagesIntervalSec < 180) //По ТЗ необходимо не реже чем 1 раз в 3 мин
          return 180; //По умолчанию - 3 мин
        else
          return _GetPackagesIntervalSec;
      }
      set { _GetPackagesIntervalSec = value; }
    }
    int _GetPackagesIntervalSec;

    /// <summary>
    /// Категория доставки по ОАИС
    /// </summary>
    public string DeliveryKindOaisName { get; set; }

    /// <summary>
    /// ISN категории доставки по ОАИС
    /// </summary>
    public int DeliveryKindOaisIsn { get; set; }

    /// <summary>
    /// Есть ли входящие файлы для конвертации
    /// </summary>
    public FilesConvertationType EnableInFilesConvertation { get; set; }

    /// <summary>
    /// Статус элементов для конвертации
    /// </summary>
    public AttachFilesType AttachFilesConvertation { get; set; }

    /// <summary>
    /// Признак отправки псевдонима
    /// </summary>
    public SendAliasType SendAlias { get; set; }

    /// <summary>
    /// Организации, участвующие в отправке псевдонимов
    /// </summary>
    public string SendAliasToOrg { get; set; }

    #region Устаревшие

    /// <summary>
    /// Карта регистрации входящих (ОАИС)
    /// </summary>
    public string FirstOaisAutoRegistrationCardName { get; set; }

    /// <summary>
    /// Карта регистрации входящих (ОАИС)
    /// </summary>
    public string FirstOaisAutoRegistrationCardCode { get; set; }

    /// <summary>
    /// Признак группы входящих (ОАИС)
    /// </summary>
    public string FirstOaisAutoRegistrationDocGroupName { get; set; }

    /// <summary>
    /// Код признака группы входящих (ОАИС)
    /// </summary>
    public string FirstOaisAutoRegistrationDocGroupCode { get; set; }

    /// <summary>
    /// Карта регистрации исходящих (ОАИС)
    /// </summary>
    public string SecondOaisAutoRegistrationCardName { get; set; }

    /// <summary>
    /// Код карты регистрации исходящих (ОАИС)
    /// </summary>
    public string SecondOaisAutoRegistrationCardCode { get; set; }

    /// <summary>
    /// Признак группы исходящих (ОАИС)
    /// </summary>
    public string SecondOaisAutoRegistrationDocGroupName { get; set; }

    /// <summary>
    /// Код признака группы исходящих (ОАИС)
    /// </summary>
    public string SecondOaisAutoRegistrationDocGroupCode { get; set; }

    #endregion

    /// <summary>
    /// Признак использования ручной регистрации (ОАИС)
    /// </summary>
    public bool OaisEnableManualRegistration { get; set; }

    /// <summary>
    /// Признак вывода сообщений ОАИС
    /// </summary>
    public bool ShowOaisAlerts { get; set; }

    /// <summary>
    /// Наименование АП (ОАИС)
    /// </summary>
    public string SpecialSelectedApName { get; set; }

    /// <summary>
    /// Код СМДО АП (ОАИС)
    /// </summary>
    public string SpecialSelectedApSmdoCode { get; set; }

    /// <summary>
    /// Признак автоматической отправки ошибок обработки входящих файлов на отдельный адрес
    /// </summary>
    public bool IsSendToAdmin { get; set; }

    /// <summary>
    /// Отправитель для уведомлений администратору
    /// </summary>
    public string AdminEmailFrom { get; set; }

    /// <summary>
    /// Логин для отправки уведомлений администратору
    /// </summary>
    public string AdminEmailLogin { get; set; }

    /// <summary>
    /// Пароль для отправки уведомлений администратору
    /// </summary>
    public string AdminEmailPassword { get; set; }

    /// <summary>
    /// Сервер SMTP
    /// </summary>
    public string AdminServerSmtp { get; set; }

    /// <summary>
    /// Порт сервера SMTP
    /// </summary>
    public int AdminServerSmtpPort { get; set; }

    /// <summary>
    /// Сервер POP
    /// </summary>
    public string AdminServerPop { get; set; }

    /// <summary>
    /// Порт сервера POP
    /// </summary>
    public int AdminServerPopPort { get; set; }

    /// <summary>
    /// Адрес получателя (СЭД) для уведомлений администратору
    /// </summary>
    public string AdminEmailServerSmdoTo { get; set; }
  }
}
