using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json;
using EdCrypto;
using EdDataGate6.Common.Contracts;
using EdDataGate6.Common.Entities;
using EdDataGate6.Common.Entities.RepickUp;
using EdDataGate6.Common.Extensions;
using EdDataGate6.Common.Services;
using GarbeVio;
using EdLib;
using EdLib.Bases;
using EdLib.Options;
using EdModels;
using EdModels.Enums;
using BraroRa.Common.Extensions;
using BraroRa;
using DravoLio.Services;

namespace SylaVia {
    public sealed partial class GrafProvider: BaseProvider, IDeloProvider {
    }
}
