using System;

namespace SylaVia {
  /// <summary>
  /// Бизнес-сущность: АргРез_RPL_FILE_BO.
  /// </summary>
  public sealed class EdResolReplyFile {
    
    /// <summary>
    /// ISN файла.
    /// </summary>
    public Int32 ISN {
      get;
      internal set;
    }

    /// <summary>
    /// Описание.
    /// </summary>
    public String Description {
      get;
      internal set;
    }

    /// <summary>
    /// Имя файла.
    /// </summary>
    public String Name {
      get;
      internal set;
    }

    /// <summary>
    /// Количество подписей.
    /// </summary>
    public Int32 SigCount {
      get;
      internal set;
    }

  }
}
