using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using VellaDor;
using VellaDor.CryptAPI.Avest;
using Xunit;

namespace SELLEVEX.Tests.Crypto
{
    /// <summary>
    /// Подключение к стенду Avest (stubs/EdCrypto) один раз для коллекции "Avest".
    /// В Windows Avest CSP при установке регистрирует OID подписи bign в системе; Mono берёт имена OID
    /// только из своей таблицы, поэтому OID вносится туда так же, как это сделала бы установка CSP
    /// </summary>
    public sealed class AvestFixture
    {
        public AvCmResult ConnectResult { get; }

        public AvestFixture()
        {
            var lookup = typeof(Oid).Assembly.GetType("Internal.Cryptography.OidLookup");
            if (lookup?.GetField("s_lateBoundOidToFriendlyName", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) is IDictionary<string, string> names)
            {
                names["1.2.112.0.2.0.34.101.45.12"] = "bign-with-hbelt";
            }
            ConnectResult = AvConnector.Connect();
        }

        /// <summary>
        /// Разбор подписи PkcsMessageParser (internal), как в окне сведений о подписи
        /// </summary>
        public static ParsedMessage Parse(string datFile, string sigFile)
        {
            var parser = typeof(AvSigner).Assembly.GetType("VellaDor.CryptAPI.Avest.PkcsMessageParser");
            return (ParsedMessage)parser.GetMethod("ParseFromFile").Invoke(null, new object[] { datFile, sigFile, AvCmVerifySignFlag.DEFAULT });
        }
    }

    [CollectionDefinition("Avest")]
    public sealed class AvestCollection : ICollectionFixture<AvestFixture>
    {
    }
}
