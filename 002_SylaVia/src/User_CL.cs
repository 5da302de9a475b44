using System;

namespace SylaVia {
  /// <summary>
  /// Бизнес-сущность: Исполнитель_CL.
  /// </summary>
  public sealed class User_CL : _BaseLineClassif, IClassifList {

    /// <summary>
    /// Конструктор экземпляра класса.
    /// </summary>
    public User_CL() : base() {
    }

    /// <summary>
    /// Инициализировать экземпляр класса данными.
    /// </summary>
    /// <param name="source">Исходный объект.</param>
    public void FillByEapiSource(Object source) {
      EApi.User inSource = source as EApi.User;
      if (inSource != null) {
        this.Isn = Convert.ToInt32(inSource.Isn);
        this.Name = Convert.ToString(inSource.Name);
      } else {
        throw new Exception();
      }
    }
  }
}
