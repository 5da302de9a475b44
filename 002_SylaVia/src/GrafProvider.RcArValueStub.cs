/*
 * Awaits a lookup of one attribute's stored value on a registration card, identified by card
 * number and attribute name, within the partial GrafProvider class.
 */
using System;
using System.Threading.Tasks;
using SylaVia.Model;
using SylaVia.Utilities;
using SylaViaContext.Model.Anonymous.Graf;
using SylaViaContext.Model.Types.Graf;
using SylaViaContext.Model.Types.Graf.Common;
using SylaViaContext.Ref.Model;
using GarbeVio;
using EdModels.Common;
using EdModels.Entities;
using Newtonsoft.Json;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<DpRefLink[]> GetRc_ArValueAsync(int rcIsn, string arName)
        {
            // Awaiting here keeps the returned task pending until the lookup finishes, so any
            // exception from the lookup surfaces to the caller through that task.
            string result = await GetRcArValueAsync(rcIsn, arName);
            return null;
        }
    }
}
