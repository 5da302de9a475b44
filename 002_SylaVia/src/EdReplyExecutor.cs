using System;

namespace SylaVia {
  /// <summary>
  /// Бизнес-сущность: Исполнитель_BO.
  /// </summary>
  public sealed class EdReplyExecutor {

    /// <summary>
    /// Конструктор экземпляра класса (закрытый).
    /// </summary>
    internal EdReplyExecutor(Object post, Object surname) {
      this.Post = Convert.ToString(post);
      this.Surname = Convert.ToString(surname);
      this.Edid = Guid.NewGuid();
      return;
    }

    /// <summary>
    /// ИД строки.
    /// </summary>
    public Guid Edid {
      get;
    }
    
    /// <summary>
    /// Наименование должности.
    /// </summary>
    public String Post {
      get;
    }
    
    /// <summary>
    /// Фамилия исполнителя.
    /// </summary>
    public String Surname {
      get;
    }

    /// <summary>
    /// Представление экземпляра объекта строкой.
    /// </summary>
    /// <returns>Представление экземпляра объекта строкой.</returns>
    public override String ToString() {
      return this.Surname;
    }
  }
}
