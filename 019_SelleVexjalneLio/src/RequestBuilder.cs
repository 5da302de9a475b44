/*
 * Builds HttpRequestMessage objects for each supported RequestType from lookup tables filled in
 * the static constructor. GetRequestMessage finds the builder for the type and first checks that a
 * token is present for every type except GetToken. It then invokes the builder and finally sets
 * the Authorization header: Basic with the given pair for GetToken, Bearer with the token for all
 * others. Builders fix only the method, relative URL and body. Two parallel paths exist, one
 * reading a parameter dictionary and one reading an IRequestParameters object.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Net.Http.Headers;


namespace SelleVex.jalneLio
{
    public static class RequestBuilder
    {
        /// <summary>
        /// Media type used for the JSON bodies built here.
        /// </summary>
        public const string const_app_js = "application/json";
        /// <summary>
        /// Signature of the dictionary-based builders, which receive the caller's dictionary
        /// unchanged.
        /// </summary>
        delegate HttpRequestMessage RequestMethodDelegate(Dictionary<RequestBuilderParameterType, string> parameters);
        /// <summary>
        /// Signature of builders that read an IRequestParameters object instead of a dictionary.
        /// </summary>
        delegate HttpRequestMessage RequestParametersMethodDelegate(IRequestParameters parameters);
        /// <summary>
        /// Maps each request type to its dictionary-based builder. Only the static constructor
        /// writes to it.
        /// </summary>
        static Dictionary<RequestType, RequestMethodDelegate> requestMethodsDictionary;
        /// <summary>
        /// Lookup used only by the IRequestParameters overload of GetRequestMessage.
        /// </summary>
        static Dictionary<RequestType, RequestParametersMethodDelegate> requestMethodsParameters;

        /// <summary>
        /// Registers the builders once. Dictionary.Add throws on a duplicate key, and an exception
        /// here surfaces as TypeInitializationException on first use of the class.
        /// </summary>
        static RequestBuilder() {
            requestMethodsDictionary = new Dictionary<RequestType, RequestMethodDelegate>();
            requestMethodsParameters = new Dictionary<RequestType, RequestParametersMethodDelegate>();
            requestMethodsDictionary.Add(RequestType.GetToken, getTokenRequest);
            requestMethodsDictionary.Add(RequestType.GetDocTypeDictionary, getDocTypeDictionary);
            requestMethodsDictionary.Add(RequestType.GetFileTypeDictionary, getFileTypeDictionary);
            requestMethodsDictionary.Add(RequestType.GetDepartamentKindDictionary, getDepartamentKindDictionary);
            requestMethodsDictionary.Add(RequestType.GetOrganizationDictionary, getOrganizationDictionary);
            requestMethodsDictionary.Add(RequestType.Список_административных_процедур, getAPDictionary);
            requestMethodsDictionary.Add(RequestType.GetFilteredTypeDictionary, getFilteredTypeDictionary);
            requestMethodsDictionary.Add(RequestType.GetFilteredKindDictionary, getFilteredKindDictionary);
            requestMethodsDictionary.Add(RequestType.GetFilteredDepartamentKindDictionary, getFilteredDepartamentKindDictionary);
            requestMethodsDictionary.Add(RequestType.GetFilteredOrganizationDictionary, getFilteredOrganizationDictionary);
            // This type and Отправка_Тела_Квитанции below build the same POST, to the same URL,
            // with the same body key.
            requestMethodsDictionary.Add(RequestType.Пакет_регистрации, getRegisterPacketRequest);
            requestMethodsDictionary.Add(RequestType.Отправка_в_маршрутизатор, SendPacket);
            requestMethodsDictionary.Add(RequestType.Отправка_эцп, SendEds);
            requestMethodsDictionary.Add(RequestType.Удаление_заявки, DeletePacket);
            requestMethodsDictionary.Add(RequestType.Отправка_Тела_Квитанции, SendAckBody);
        }

        /// <summary>
        /// Entry point for dictionary parameters. The order is lookup, token check, build, then
        /// auth header.
        /// </summary>
        public static HttpRequestMessage GetRequestMessage(
            RequestType requestType, 
            Dictionary<RequestBuilderParameterType, string> parameters,
            string authPair)
        {
            // An unregistered type fails here, before any parameter is read.
            if (!requestMethodsDictionary.ContainsKey(requestType))
                throw new NotImplementedException();

            // Checking the token before building means a missing token is reported as
            // WrongRequestParametersException, not as a KeyNotFoundException from the header step.
            CheckToken(requestType, parameters);
            // Builders index the dictionary directly, so a missing PacketId, FileId, Eds or
            // RegistrationTokenContent key throws KeyNotFoundException. Only the filtered searches
            // check their keys first.
            HttpRequestMessage message = requestMethodsDictionary[requestType].Invoke(parameters);
            // The header is set on the message the builder returned, overwriting nothing the
            // builders set.
            SetAutorizationHeader(message, requestType, parameters, authPair);
            return message;
        }

        /// <summary>
        /// Same sequence as the dictionary overload, but the token is read from the object. It
        /// succeeds only for types present in requestMethodsParameters.
        /// </summary>
        public static HttpRequestMessage GetRequestMessage(
            RequestType requestType, 
            IRequestParameters parameters,
            string authPair)
        {
            if (!requestMethodsParameters.ContainsKey(requestType))
                throw new NotImplementedException();

            // With a null object this throws for every type except GetToken, where the null
            // reaches the builder unchecked.
            CheckToken(requestType, parameters);
            HttpRequestMessage message = requestMethodsParameters[requestType].Invoke(parameters);
            SetAutorizationHeader(message, requestType, parameters, authPair);
            return message;
        }

        private static HttpRequestMessage getRegisterPacketRequest(Dictionary<RequestBuilderParameterType, string> parameters) {
            // Posts the RegistrationTokenContent string as the body, unchanged.
            var message = new HttpRequestMessage(HttpMethod.Post, "api/receiver/1.0.0/org/SMDO~1.0.0/package");
            message.Content = new StringContent(parameters[RequestBuilderParameterType.RegistrationTokenContent]);
            // Replaces the text/plain type StringContent sets by default. The new header carries
            // no charset parameter.
            message.Content.Headers.ContentType = new MediaTypeHeaderValue(const_app_js);
            return message;
        }

        /// <summary>
        /// The only request sent with Basic credentials, since SetAutorizationHeader picks Basic
        /// for GetToken.
        /// </summary>
        private static HttpRequestMessage getTokenRequest(Dictionary<RequestBuilderParameterType, string> parameters) {
            // The client-credentials grant goes in the query string, and the credentials travel in
            // the Basic header.
            string authParams = $"scope=application&grant_type=client_credentials";
            var message = new HttpRequestMessage(HttpMethod.Post, "api/token?" + authParams);
            // The body is empty but still typed as form-urlencoded.
            message.Content = new StringContent("");
            message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            return message;
        }

        /// <summary>
        /// The dictionary reads take no inputs. The parameter only satisfies the delegate
        /// signature, and the token is applied later by GetRequestMessage.
        /// </summary>
        private static HttpRequestMessage getDocTypeDictionary(Dictionary<RequestBuilderParameterType, string> parameters) {
            var message = new HttpRequestMessage(HttpMethod.Get, "api/smdo_nsi_doc_type/1.0.0/smdo_nsi/doc_type/v1/x-actual");
            return message;
        }

        private static HttpRequestMessage getFileTypeDictionary(Dictionary<RequestBuilderParameterType, string> parameters) {
            var message = new HttpRequestMessage(HttpMethod.Get, "api/smdo_nsi_file_type/1.0.0/smdo_nsi/file_type/v1/x-actual");
            return message;
        }

        private static HttpRequestMessage getDepartamentKindDictionary(Dictionary<RequestBuilderParameterType, string> parameters) {
            // Unlike the other dictionary reads, this path has no versioned service prefix.
            var message = new HttpRequestMessage(HttpMethod.Get, "api/smdo_nsi/sed_type/v1");
            return message;
        }

        private static HttpRequestMessage getOrganizationDictionary(Dictionary<RequestBuilderParameterType, string> parameters) {
            var message = new HttpRequestMessage(HttpMethod.Get, "api/smdo_nsi_subscriber/1.0.0/smdo_nsi/subscriber/v1/x-actual");
            return message;
        }

        private static HttpRequestMessage getAPDictionary(Dictionary<RequestBuilderParameterType, string> parameters) {
            var message = new HttpRequestMessage(HttpMethod.Get, "api/usvc-service/1.0.0/usvc/usvcService/v1");
            return message;
        }

        /// <summary>
        /// Searches the doc_type dictionary with a single "like" condition.
        /// </summary>
        private static HttpRequestMessage getFilteredKindDictionary(Dictionary<RequestBuilderParameterType, string> parameters) {
            // Both filter keys must be present, or the request is refused before any message is
            // built.
            if (!parameters.ContainsKey(RequestBuilderParameterType.FilterName) || !parameters.ContainsKey(RequestBuilderParameterType.FilterValue))
                throw new WrongRequestParametersException("Не задан один из параметров: имя поля фильтра, значение фильтра.");

            string filterName = parameters[RequestBuilderParameterType.FilterName];
            string filterValue = parameters[RequestBuilderParameterType.FilterValue];
            var message = new HttpRequestMessage(HttpMethod.Post, "api/smdo_nsi/doc_type/v1/search");
            // The filter name is inserted into the JSON key as given, while JsonConvert.ToString
            // quotes and escapes the value. For example, name "name" and value "Ив" produce
            // {"name":[{"value":"Ив","operation":"like"}]}.
            message.Content = new StringContent("{\"" + filterName + "\":"
                    + "[{\"value\":" + JsonConvert.ToString(filterValue) + ",\"operation\":\"like\"}]}");
            message.Content.Headers.ContentType = new MediaTypeHeaderValue(const_app_js);
            return message;
        }

        /// <summary>
        /// Same body shape as the search above, but sent to the file_type search endpoint.
        /// </summary>
        private static HttpRequestMessage getFilteredTypeDictionary(Dictionary<RequestBuilderParameterType, string> parameters) {
            if (!parameters.ContainsKey(RequestBuilderParameterType.FilterName) || !parameters.ContainsKey(RequestBuilderParameterType.FilterValue))
                throw new WrongRequestParametersException("Не задан один из параметров: имя поля фильтра, значение фильтра.");

            string filterName = parameters[RequestBuilderParameterType.FilterName];
            string filterValue = parameters[RequestBuilderParameterType.FilterValue];
            var message = new HttpRequestMessage(HttpMethod.Post, "api/smdo_nsi/file_type/v1/search");
            message.Content = new StringContent("{\"" + filterName + "\":"
                    + "[{\"value\":" + JsonConvert.ToString(filterValue) + ",\"operation\":\"like\"}]}");
            message.Content.Headers.ContentType = new MediaTypeHeaderValue(const_app_js);
            return message;
        }

        /// <summary>
        /// Same body shape, sent to the sed_type search endpoint.
        /// </summary>
        private static HttpRequestMessage getFilteredDepartamentKindDictionary(Dictionary<RequestBuilderParameterType, string> parameters) {
            if (!parameters.ContainsKey(RequestBuilderParameterType.FilterName) || !parameters.ContainsKey(RequestBuilderParameterType.FilterValue))
                throw new WrongRequestParametersException("Не задан один из параметров: имя поля фильтра, значение фильтра.");

            string filterName = parameters[RequestBuilderParameterType.FilterName];
            string filterValue = parameters[RequestBuilderParameterType.FilterValue];
            var message = new HttpRequestMessage(HttpMethod.Post, "api/smdo_nsi/sed_type/v1/search");
            message.Content = new StringContent("{\"" + filterName + "\":"
                    + "[{\"value\":" + JsonConvert.ToString(filterValue) + ",\"operation\":\"like\"}]}");
            message.Content.Headers.ContentType = new MediaTypeHeaderValue(const_app_js);
            return message;
        }

        /// <summary>
        /// Same body shape, sent to the subscriber search endpoint.
        /// </summary>
        private static HttpRequestMessage getFilteredOrganizationDictionary(Dictionary<RequestBuilderParameterType, string> parameters) {
            if (!parameters.ContainsKey(RequestBuilderParameterType.FilterName) || !parameters.ContainsKey(RequestBuilderParameterType.FilterValue))
                throw new WrongRequestParametersException("Не задан один из параметров: имя поля фильтра, значение фильтра.");

            string filterName = parameters[RequestBuilderParameterType.FilterName];
            string filterValue = parameters[RequestBuilderParameterType.FilterValue];
            var message = new HttpRequestMessage(HttpMethod.Post, "api/smdo_nsi/subscriber/v1/search");
            message.Content = new StringContent("{\"" + filterName + "\":"
                    + "[{\"value\":" + JsonConvert.ToString(filterValue) + ",\"operation\":\"like\"}]}");
            message.Content.Headers.ContentType = new MediaTypeHeaderValue(const_app_js);
            return message;
        }

        private static HttpRequestMessage SendPacket(Dictionary<RequestBuilderParameterType, string> parameters) {
            // A GET on the package's send subpath. PacketId is appended to the path without
            // escaping.
            var message = new HttpRequestMessage(HttpMethod.Get, "api/receiver/1.0.0/org/SMDO~1.0.0/package/" + parameters[RequestBuilderParameterType.PacketId] + "/send");
            return message;
        }

        private static HttpRequestMessage DeletePacket(Dictionary<RequestBuilderParameterType, string> parameters) {
            // A DELETE on the package path itself, built from PacketId alone.
            var message = new HttpRequestMessage(HttpMethod.Delete, "api/receiver/1.0.0/org/SMDO~1.0.0/package/" + parameters[RequestBuilderParameterType.PacketId]);
            return message;
        }

        /// <summary>
        /// Identical to getRegisterPacketRequest: a POST of the RegistrationTokenContent string to
        /// the package endpoint.
        /// </summary>
        private static HttpRequestMessage SendAckBody(Dictionary<RequestBuilderParameterType, string> parameters) {
            var message = new HttpRequestMessage(HttpMethod.Post, "api/receiver/1.0.0/org/SMDO~1.0.0/package");
            message.Content = new StringContent(parameters[RequestBuilderParameterType.RegistrationTokenContent]);
            message.Content.Headers.ContentType = new MediaTypeHeaderValue(const_app_js);
            return message;
        }

        /// <summary>
        /// All three keys are required. The path has the form
        /// package/{packetId}/attach/{fileId}/signs.
        /// </summary>
        private static HttpRequestMessage SendEds(Dictionary<RequestBuilderParameterType, string> parameters) {
            string packetId = parameters[RequestBuilderParameterType.PacketId];
            string fileId = parameters[RequestBuilderParameterType.FileId];
            string eds = parameters[RequestBuilderParameterType.Eds];
            var message = new HttpRequestMessage(HttpMethod.Put, "api/receiver/1.0.0/org/SMDO~1.0.0/package/" + packetId + "/attach/" + fileId + "/signs");
            // The Eds string is the whole body. Passing the media type to the constructor keeps a
            // UTF-8 charset, unlike the bodies above, whose ContentType is replaced afterwards.
            message.Content = new StringContent(eds, Encoding.UTF8, const_app_js);
            return message;
        }

        /// <summary>
        /// Requires a non-empty Token entry for every type except GetToken. Because of the short
        /// circuit, GetToken accepts even a null dictionary: its builder and header step never read
        /// it.
        /// </summary>
        private static void CheckToken(RequestType requestType, Dictionary<RequestBuilderParameterType, string> parameters) {
            if (requestType != RequestType.GetToken && (!parameters.ContainsKey(RequestBuilderParameterType.Token) || string.IsNullOrEmpty(parameters[RequestBuilderParameterType.Token])))
                throw new WrongRequestParametersException("Не задан токен");
        }

        private static void CheckToken(RequestType requestType, IRequestParameters parameters) {
            // The null-conditional read makes a null object count as a missing token instead of
            // throwing NullReferenceException.
            if (requestType != RequestType.GetToken && string.IsNullOrEmpty(parameters?.Token))
                throw new WrongRequestParametersException("Не задан токен");
        }

        /// <summary>
        /// GetToken gets Basic with the caller's pair, such as the Base64 login:password string
        /// PairBuilder builds. Every other type gets Bearer with the token CheckToken has already
        /// verified.
        /// </summary>
        private static void SetAutorizationHeader(HttpRequestMessage request, RequestType requestType, Dictionary<RequestBuilderParameterType, string> parameters, string authPair) {
            if (requestType == RequestType.GetToken)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authPair);
            else
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", parameters[RequestBuilderParameterType.Token]);
        }

        /// <summary>
        /// Mirrors the dictionary version and reads the Bearer token from the object's Token
        /// property.
        /// </summary>
        private static void SetAutorizationHeader(HttpRequestMessage request, RequestType requestType, IRequestParameters parameters, string authPair) {
            if (requestType == RequestType.GetToken)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authPair);
            else
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", parameters.Token);
        }

    }
}
