using System;

namespace SylaVia {
  /// <summary>
  /// Бизнес-сущность: АргРез_RPL_BO.
  /// </summary>
  public sealed class EdReply {

    /// <summary>
    /// Isn ответа.
    /// </summary>
    public Int32 Isn {
      get;
      internal set;
    }

    /// <summary>
    /// Доп.информация.
    /// </summary>
    public String Text {
      get;
      internal set;
    }

    /// <summary>
    /// Признаки основного.
    /// </summary>
    public Boolean Main {
      get;
      internal set;
    }

    /// <summary>
    /// Порядок исполнения.
    /// </summary>
    public Int32 OrderExec {
      get;
      internal set;
    }

    /// <summary>
    /// Фактическая дата.
    /// </summary>
    public DateTime? FactDate {
      get;
      internal set;
    }

    /// <summary>
    /// Стадия.
    /// </summary>
    public EdStation StationK {
      get;
      internal set;
    }

    /// <summary>
    /// Исполнитель.
    /// </summary>
    public EdReplyExecutor Executor {
      get;
      internal set;
    }
    
    /// <summary>
    /// Файлы к ответу.
    /// </summary>
    public EdResolReplyFile[] Files {
      get;
      internal set;
    }

  }
}
