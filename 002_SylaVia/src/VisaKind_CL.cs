using System;

namespace SylaVia {
  /// <summary>
  /// Бизнес-сущность: ВидыВиз_CL.
  /// </summary>
  public sealed class VisaKind_CL: _BaseLineClassif, IClassifList {

    /// <summary>
    /// Конструктор экземпляра класса.
    /// </summary>
    public VisaKind_CL() : base() {
    }

    /// <summary>
    /// Инициализировать экземпляр класса данными.
    /// </summary>
    /// <param name="source">Исходный объект.</param>
    public void FillByEapiSource(Object source) {
      EApi.VisaKind inSource = source as EApi.VisaKind;
      if (inSource != null) {
        this.Isn = Convert.ToInt32(inSource.Isn);
        this.Name = Convert.ToString(inSource.Name);
      } else {
        throw new Exception();
      }
    }
  }
}
