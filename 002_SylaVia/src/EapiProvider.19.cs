namespace SylaVia
{
	///<summary>Класс реализующий работу с поставщиком ECOM-методов EAPI</summary>
	public sealed partial class EapiProvider : BaseProvider, IDeloProvider
	{
	}
}
