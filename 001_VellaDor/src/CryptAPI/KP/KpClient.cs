/*
 * Sends JSON POST requests to a local signing service and maps the replies onto response types.
 * Each public method builds a request object and calls SendRequestAsync with an operation kind
 * whose enum name becomes the URL path. It then passes the reply text to ParseResult. Non-success
 * HTTP replies become exceptions, except error 804, which yields null. ParseResult turns that null
 * or any empty reply into a default-constructed response, so callers get an empty object rather
 * than null for that case.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using BraroRa;
using VellaDor.CryptAPI.Avest;

namespace VellaDor.CryptAPI.KP
{
  public static class KpClient
  {
    const string appjs = @"application/json";
    const string CONST_KP_URL = @"http://127.0.0.1";
    const string CONST_KP_PORT = @"8084";

    /// <summary>
    /// Адрес службы из настроек выбора сертификата (CertSelectionSettings.json), по умолчанию локальный
    /// </summary>
    static string GetKpUrl()
    {
      // Init runs on every request, so each call reads the service address from
      // CertSelectionSettings.json in the application base directory. A null KpUrl falls back to
      // CONST_KP_URL and CONST_KP_PORT joined by a colon.
      BaseAppStorage<SelectCertsSettingsStorage>.Init(AppDomain.CurrentDomain.BaseDirectory, "CertSelectionSettings.json");
      return BaseAppStorage<SelectCertsSettingsStorage>.GetCopy().KpUrl ?? $"{CONST_KP_URL}:{CONST_KP_PORT}";
    }

    static Encoding GetEncoding()
    {
      return Encoding.UTF8;
    }

    static async Task<string> SendRequestAsync<T>(T oparam, KpOperationKind operation)
    {
      string jsonResult = null;

      string jsonParam = JsonConvert.SerializeObject(oparam);

      using (var client = new HttpClient())
      {
        // The enum name forms the path segment. For example, KpOperationKind.sign_kta_cms posts to
        // "<base>/sign_kta_cms".
        var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"{GetKpUrl()}/{operation}");
        requestMessage.Content = new StringContent(jsonParam, GetEncoding(), appjs);
        
        var response = await client.SendAsync(requestMessage);

        jsonResult = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
          // Any exception in this branch, including a reply body that is not valid ErrorResponse
          // JSON, is rethrown by the catch as a new Exception that carries only the message.
          try
          {
            if (response.StatusCode == HttpStatusCode.RequestEntityTooLarge)
            {
              throw new Exception(response.ReasonPhrase);
            }

            var result = JsonConvert.DeserializeObject<ErrorResponse>(jsonResult);

            if (result.error == 804)  // пользователь отказался в выборе карты
            {
              return null;
            }

            throw new Exception($"{response.ReasonPhrase}:\r\n[{result.error}]");
          }
          catch (Exception ex)
          {
            throw new Exception(ex.Message);
          }
        }
      }
      return jsonResult;
    }

    static T ParseResult<T>(string json) where T : IKpResponse, new()
    {
      // A null or empty reply yields a new T with all properties unset, which is why T must have a
      // parameterless constructor.
      return !String.IsNullOrEmpty(json) ? JsonConvert.DeserializeObject<T>(json): new T();
    }
 
    public static async Task<Sign_Response> sign_async(string data, bool isDetached)
    {
      return ParseResult<Sign_Response>(await SendRequestAsync(new SignRequest(data, isDetached), KpOperationKind.sign));
    }

    public static async Task<Data_Groups_Response> data_groups_async()
    {
      // The fixed data value and "read" command are sent unchanged on every call; init and cert
      // are empty.
      var json = await SendRequestAsync(new DataGroupsRequest("Njc3NzI0", "", "read", ""), KpOperationKind.data_groups);
      var res = ParseResult<Data_Groups_Response>(json);
      return res;
    }

    public static async Task<Data_Groups_Response> cryptocard_async()
    {
      var json = await SendRequestAsync(new DataRequest("test"), KpOperationKind.cryptocard);
      var res = ParseResult<Data_Groups_Response>(json);
      return res;
    }

    public static async Task<Sign_Response> sign_cms_ac_async(string data, string ac, bool isDetached)
    {
      return ParseResult<Sign_Response>(await SendRequestAsync(new SignCmsAcRequest(data, ac, isDetached), KpOperationKind.sign_cms_ac));
    }
    public static async Task<Sign_Kta_Cms_Response> sign_kta_cms_ac_async(string dataToSign, string ac, bool isDetached)
    {
      return ParseResult<Sign_Kta_Cms_Response>(await SendRequestAsync(new SignCmsAcRequest(dataToSign, ac, isDetached), KpOperationKind.sign_kta_cms_ac));
    }

    public static async Task<Verify_Cms_Response> verify_cms_async(string cms, string data, bool isDetached)
    {
      return ParseResult<Verify_Cms_Response>(await SendRequestAsync(new VerifyCmsRequest(cms, data, isDetached), KpOperationKind.verify_cms));
    }

    public static async Task<Sign_Response> sauth_async(string data, bool isDetached)
    {
      return ParseResult<Sign_Response>(await SendRequestAsync(new SignRequest(data, isDetached), KpOperationKind.sauth));
    }

    public static async Task<Sign_Response> bauth_async(string data, string init, string cmd, string cert)
    {
      return ParseResult<Sign_Response>(await SendRequestAsync(new BauthRequest(data, init, cmd, cert), KpOperationKind.bauth));
    }

    public static async Task<Sign_Kta_Cms_Response> sign_kta_cms_async(string data, bool isDetached)
    {
      return ParseResult<Sign_Kta_Cms_Response>(await SendRequestAsync(new SignRequest(data, isDetached), KpOperationKind.sign_kta_cms));
    }

    public static async Task<Select_Auth_Response> select_auth_async(string data)
    {
      return ParseResult<Select_Auth_Response>(await SendRequestAsync(new DataRequest(data), KpOperationKind.select_auth));
    }   
  }
}
