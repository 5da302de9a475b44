using System;

namespace SylaVia {
  /// <summary>
  /// Бизнес-сущность: АргРез_BO.
  /// </summary>
  public sealed class EdResolution {

    /// <summary>
    /// Конструктор экземпляра класса (закрытый).
    /// </summary>
    internal EdResolution() {
      return;
    }

    /// <summary>
    /// ISN резолюции.
    /// </summary>
    public Int32 Isn {
      get;
      internal set;
    }

    /// <summary>
    /// Дата регистрации.
    /// </summary>
    public DateTime Date_CR {
      get;
      internal set;
    }

    /// <summary>
    /// Текст резолюции.
    /// </summary>
    public String Text {
      get;
      internal set;
    }

    /// <summary>
    /// Доп.информация.
    /// </summary>
    public String Note {
      get;
      internal set;
    }

    /// <summary>
    /// Приоритет резолюции.
    /// </summary>
    public Int32 Weight {
      get;
      internal set;
    }

    /// <summary>
    /// Срок исполнения.
    /// </summary>
    public DateTime? ResolDate {
      get;
      internal set;
    }

    /// <summary>
    /// Плановая дата.
    /// </summary>
    public DateTime? PlanDate {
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
    /// ФИО автора резолюции.
    /// </summary>
    public EdResolAuthor Author {
      get;
      internal set;
    }

    /// <summary>
    /// Ответы на резолюции.
    /// </summary>
    public EdReply[] Replies {
      get;
      internal set;
    }
  }
}
