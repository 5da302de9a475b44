using System;

namespace SylaVia {
  /// <summary>
  /// Бизнес-сущность: Status_CL.
  /// </summary>
  public sealed class Status_CL: _BaseTreeClassif, IClassifList {

    /// <summary>
    /// Конструктор экземпляра класса.
    /// </summary>
    public Status_CL() : base() {
    }

    /// <summary>
    /// Инициализировать экземпляр класса данными.
    /// </summary>
    /// <param name="source">Исходный объект.</param>
    public void FillByEapiSource(Object source) {
      EApi.Status inSource = source as EApi.Status;
      if (inSource != null) {
        this.Isn = Convert.ToInt32(inSource.Isn);
        this.DCode = Convert.ToString(inSource.DCode);
        this.Name = Convert.ToString(inSource.Name);
        this.ParentIsn = GarbeVio.EdConvert.ToInt_N(inSource.Parent.Isn);
        this.IsNode = inSource.IsNode;
      } else {
        throw new Exception();
      }
    }
  }
}
