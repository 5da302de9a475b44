using System;
using System.Linq;
using System.Windows;
using EApi;

namespace SylaVia {
  /// <summary>Карточка пользователя. Содержит набор прав</summary>
  public sealed class CardModel {

    internal CardPermission[] _permissions = new CardPermission[0];
    internal FuncList[] _permissionsG = new FuncList[0];



    internal CardModel(CardIndex card, bool homeCard) {
      if (card != null) {
        Isn = Convert.ToInt32(card.Isn);
        DCode = Convert.ToString(card.DCode);
        Name = Convert.ToString(card.Name) ?? "-";
        HomeCard = homeCard;
      }
    }


    internal CardModel(dynamic isn, dynamic due, dynamic name, dynamic homeCard) {
      Isn = Convert.ToInt32(isn);
      DCode = Convert.ToString(due);
      Name = Convert.ToString(name) ?? "-";
      HomeCard = Convert.ToBoolean(homeCard);
    }


    /// <summary>ИД</summary>
    public int Isn { get; }
    /// <summary>Код</summary>
    public string DCode { get; }
    /// <summary>Наименование</summary>
    public string Name { get; }
    /// <summary>
    /// Признак главной карточки. Отражает тот факт, что пользователь прошел
    /// поиск по карточкам и в итоге была определена итоговая карточка. На основании этой карточки
    /// появляется массив прав для системы
    /// </summary>
    public bool HomeCard { get; }
    /// <summary>
    /// Список прав, предоставляемой внутри карточки 
    /// </summary>
    public CardPermission[] Permissions { get { return _permissions; } }
    /// <summary>
    /// Список прав по функциям
    /// </summary>
    public FuncList[] PermissionsG { get { return _permissionsG; } }
    /// <summary>
    /// Проверка прав на выполнение операций
    /// </summary>
    /// <param name="values">Набор проверяемых прав</param>
    /// <returns>Признак прав пользователя о наличии операций в карточке</returns>
    public bool GotPermissions(params CardPermission[] values) {
      foreach (var permission in values) {
        if (!Permissions.Contains(permission))
          return false;
      }
      return true;
    }


    public bool GotPermissions(params FuncList[] values) {
      foreach (var permission in values) {
        if (!PermissionsG.Contains(permission))
          return false;
      }
      return true;
    }

    public override string ToString() {
      return Name;
    }
  }
}
