using System;

namespace SylaVia {
  /// <summary>
  /// Бизнес-сущность: Стадия_BO.
  /// </summary>
  public sealed class EdStation {

    public const string ST_OKON1 = "окончательный";
    public const string ST_OKON2 = "окончательное";
    public const string ST_PROM1 = "промежуточный";
    public const string ST_PROM2 = "промежуточное";

    /// <summary>
    /// Конструктор экземпляра класса (закрытый).
    /// </summary>
    internal EdStation(Int32 isn, String name) {
      this.Isn = isn;
      this.Name = name;
      return;
    }

    /// <summary>
    /// ISN стадии.
    /// </summary>
    public Int32 Isn {
      get;
    }

    /// <summary>
    /// Наименование.
    /// </summary>
    public String Name {
      get;
    }
  }
}
