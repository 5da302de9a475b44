/*
 * Holds a signed-in user's identity as read-only values, built either from an EApi.User object or
 * from four separate strings.
 */
using System;
namespace SylaVia {
  /// <summary>Авторизованный пользователь</summary>
  public sealed class LoggedUser {

    internal LoggedUser(EApi.User user) {
      // A null user leaves every property at its default: Isn is 0 and the strings are null.
      if (user != null) {
        Isn = Convert.ToInt32(user.Isn);
        Login = Convert.ToString(user.Id);
        Name = Convert.ToString(user.Name);
        Depart = Convert.ToString(user.Depart) ?? "-";
      }
    }

    internal LoggedUser(string isn, string login, string fio, string department) {
      // A null isn gives 0, and non-numeric text throws FormatException.
      Isn = Convert.ToInt32(isn);
      Login = login;
      Name = fio;
      Depart = department;
    }


    /// <summary>ИД</summary>
    public int Isn { get; }
    /// <summary>Логин</summary>
    public string Login { get; }
    /// <summary>ФИО</summary>
    public string Name { get; }
    /// <summary>Подразделение</summary>
    public string Depart { get; }
  }
}
