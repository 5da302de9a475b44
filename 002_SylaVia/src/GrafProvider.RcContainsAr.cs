/*
 * Reports whether a card exposes the arRcValue field named apiName: true when the query succeeds
 * and arRcValue is non-null, and false on a null value or on any exception from the query or the
 * dynamic access.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SylaVia
{
    /// <summary>
    /// Provaider over WebAPI GraphQL
    /// </summary>
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<bool> IsRcContainsArAsync(int rcIsn, string apiName)
        {
            // A null or empty apiName throws before any request is sent.
            if (string.IsNullOrEmpty(apiName))
            {
                throw new ArgumentNullException(nameof(apiName));
            }
            
            try
            {
                var docRcNode = await this.ExecuteDynamicAsync("{getDocRc(isnDoc:" + rcIsn + "){arRcValue{" + apiName + "}}}");
                if (docRcNode.data.getDocRc.arRcValue == null)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
