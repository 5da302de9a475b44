namespace GrafProv.Request
{
	/// <summary>
	/// Тело запроса входа в CoreHost (POST CoreHost/identity/api/login/)
	/// </summary>
	public sealed class LoginRequest
	{
		public LoginRequest(string login, string password)
		{
			Login = login;
			Password = password;
		}

		public string Login { get; }

		public string Password { get; }
	}
}
