using GarbeVio;
using EdModels;
using EdPortalBase.Mutations;
using BraroRa;
using LinqKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;

namespace EdPortalBase
{
    /// <summary>
    /// Базовая реализация провайдера
    /// </summary>
    public class BaseProvider
    {
    }
}
