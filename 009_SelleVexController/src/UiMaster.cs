/*
 * Maps each logic folder kind to a display name, either a short one or a trace form that puts a
 * group prefix and colon before it. The result depends only on the arguments, and no state is
 * shared.
 */
namespace SelleVex.Controller
{
  using SelleVex.Parameters;

  public static class UiMaster
  {
    /// <summary>
    /// With getTraceName true, OutUsr gives "Исх: Для отправки"; with it false, it gives just "Для
    /// отправки".
    /// </summary>
    public static string GetLogicFolderName(LogicFolderKind logicFolder, bool getTraceName = false)
    {
      var result = string.Empty;

      switch (logicFolder)
      {
        case LogicFolderKind.OutUsr:
          result = getTraceName ? "Исх: Для отправки" : "Для отправки";
          break;

        case LogicFolderKind.OutUsrOut:
          result = getTraceName ? "Исх: В процессе отправки" : "В процессе отправки";
          break;

        case LogicFolderKind.OutSend:
          result = getTraceName ? "Исх: Все отправленные" : "Все отправленные";
          break;

        case LogicFolderKind.MartSendFail:
          result = getTraceName ? "Марш: Не доставленные" : "Не доставленные";
          break;

        case LogicFolderKind.MartSendConf:
          result = getTraceName ? "Марш: Доставленные" : "Доставленные";
          break;

        // This short name is the same as the one for MartSendConf, so only the trace form tells
        // the two kinds apart.
        case LogicFolderKind.AsndSendReq:
          result = getTraceName ? "Адр: Доставленные" : "Доставленные";
          break;

        case LogicFolderKind.MartSendFault:
          result = getTraceName ? "Марш: Доставленные с ошибкой" : "Доставленные с ошибкой";
          break;

        case LogicFolderKind.AsndSendFault:
          result = getTraceName ? "Адр: Доставленные с ошибкой" : "Доставленные с ошибкой";
          break;

        // Several kinds share a short name but each gets its own prefix, so callers that need a
        // unique label should ask for the trace form.
        case LogicFolderKind.AsndRecvReq:
          result = getTraceName ? "Вх: Для регистрации" : "Для регистрации";
          break;

        case LogicFolderKind.AsndSendReply:
          result = getTraceName ? "Адр: Зарегистрированные" : "Зарегистрированные";
          break;

        case LogicFolderKind.MartRecvReply:
          result = getTraceName ? "Вх: Зарегистрированные" : "Зарегистрированные";
          break;

        case LogicFolderKind.MartRecvFault:
          result = getTraceName ? "Вх: Отказано в доставке" : "Отказано в доставке";
          break;

        case LogicFolderKind.AsndSendRefuse:
          result = getTraceName ? "Адр: Отказано в регистрации" : "Отказано в регистрации";
          break;

        case LogicFolderKind.MartRecvRefuse:
          result = getTraceName ? "Вх: Отказано в регистрации" : "Отказано в регистрации";
          break;

        case LogicFolderKind.ProcDoc:
          result = getTraceName ? "Сбойные: Документы" : "Документы";
          break;

        case LogicFolderKind.ProcRcp:
          result = getTraceName ? "Сбойные: Квитанции" : "Квитанции";
          break;
      }

      // Any kind without a case here returns the empty string instead of throwing.
      return result;
    }
  }
}
