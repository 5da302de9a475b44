using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SelleVex.Crypto;
using Xunit;

namespace SELLEVEX.Tests.Crypto
{
    /// <summary>
    /// Сведения о подписи из CMS, созданной SignedCms: подписант (SN, G, CN латиницей, серийный 1234ABCD),
    /// выпущенный УЦ "Республиканский удостоверяющий центр ГосСУОК" (ключи сделаны openssl для теста).
    /// Кириллица в имени подписанта не берётся: Mono неверно читает BMPString, в который PkcsUtils перекодирует имя
    /// </summary>
    public class SignatureInfoTests
    {
        /// <summary>
        /// Holds the signer certificate together with its private key. MakeCms loads it with an
        /// empty password.
        /// </summary>
        private const string LeafPfx = "MIIGjQIBAzCCBlcGCSqGSIb3DQEHAaCCBkgEggZEMIIGQDCCAz8GCSqGSIb3DQEHBqCCAzAwggMsAgEAMIIDJQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQI+9KeKIqJgSwCAggAgIIC+HIupOmsCNRhP1N7p2Ve5CSzzH422vvQdFS5WJfqgO4hWQNsSB0lR+D8TzO6N/A21WbIrYzczu/ThzXJcQ6+dFYz5zzTBVelCDPfzObWWOC+qIhqkVGhhoR59JmuUrSc9A4RNIYPYwUyTN+kkC3gIB4mX/2m3Mr2CPB9Q6o4qxC47PQ0TfkJAuBaAGlVNs3UjAgIW9WJ634moRIkE175OCLY5oREUn2HBrOR/cZ3hwm0n6hbQqshywYSdUEU57iNMsJfjyV8RrExet3J8kapCISD9f62sa8octLIYAP4w8I5FXFO34j6nwLupwizVo0DsF+16OgLqrd8y+ppS1Sam8SShj9gCUYZ+IGdgLW9wDV7iVLt7hCKD1xwhNe1o6jq1frMJy55bi3gUkuZkbcpJakzZi3vN/ZR4ClwOnhYUKNg9JvrIpG+7nrZMHPe7u4kVTpt1/TEBBO1RMM9V2R9I0OpzYmyX54iT7b9teEeZ4gOGLbfE3DBkheDQa+iyv5ybLLo8c/Zb4t6yoLCzaqgrjE78fjDtJg8Vn7EnuLG7/yXDpPTOxYGqjIrF7q3YulWFrlbwCdffhnDjuw49CxvvcBNMLYvYxCeqcWlbJtH3qCFMug7gBPBvsT/UXb25QqUpSBJ9qGohKqGZPfleGv+K/oYqg2vKEh3M1Os1kAD3Y+3xtcQcGqbmLCJBXjx4VgvRb7UHgvVBUUmRdrArJR7LeN/b4F6QvMDQSzL3GPUFTGUyGiBqQY2zfBeA9exLRNQb91sghCst45GDF2D49kWQO9/R1JrkCQnVZTb7xvQIuRmPm3H33CdjmV9VIIsEVXOKuQbOjvZ7pEWYN0SdEzzvooMFVtsbgtJIwnJ0KBS3C6XzBZW+TQ3CXL8Ouz8P2HFPxuAZ5elIZ7CIB2uNGP4WYyzJz+bKqFEozirou4z/Mp/t5aiwJaylXh6R7QsbWx0//rT8aYeAgiXdfLN6XjdkwyaJNsScTRy9DronGwJ7bjK305XGlJBrcswggL5BgkqhkiG9w0BBwGgggLqBIIC5jCCAuIwggLeBgsqhkiG9w0BDAoBAqCCAqYwggKiMBwGCiqGSIb3DQEMAQMwDgQIZBWLUqzxpfkCAggABIICgB24Qt8Aacj8YDaseywECkiGPeyYeNR8a0tfQoUG2soL0QuZa6doH8NYVHa55+MyJ9CndggxKV41OOs/TqGq/HZs+Iw2DV2n9wyKFI2mzmuNnXXgTLAXzZJL/j7CcsBCukex4VzmV8t46rv4fgj7Ky9t/z9wsueSBF8FHNqRljM2oOSpBelK8lECkNnAXsChtwBt1FezMEJJla0NWyry3YsyORsl94iTwdXR1+ljKKkp+bZFCzKd+swx5kBnFLNRCb28uhpoDrixzDTlhf70wffhwJ5Z46Y2uzNrU/66gyuSK2BgV3SEluRa8bITfle/QMm7grVOv4nx7tQbR7O/fn6gkjHHjcsZajHFPq1hGfsEiXa9tBBzwbIdl7glOFbBUBglJscPxRAqJ+llDLL6TzRIYD1i/N183478vla+432XLjrnucoYHiu2OjH2MgU9cjCGHJ6tZAI2UpVP9V6iOaQtrHJEDhZHkoKjc0qyR9EZ86jIiRjPBU6dp7p32iTD1u+hyTmL9KrGPyylcp2rlARIH5kB0nHy0hlx5om7Ia476I/CZp8OAjylYC1DkpGb+rKYU/fKnv86KtEH8p7fMN0z2EHuSzrdxJJ7gUySoN8bDSfgNksiE/gtAXxqophkPJ4gKYQVd7r2qjeT7bErQRuPT/9lZqY8aUiv6W8QIDZ0S52jCCANe24RO0a3WpD1Te5sAIek70Of2LC0ROUGBJkD05EGw6B1Ewz6EBMb1MvnISslDvUyzvOXKk6h0xMcZ+Q1h64oTeiyYqUMHsASLWaauQ5rm/cwKNDI9d6hswBoBeseN3cffQiLMAutXs233EozWG918UmGAc7XkoEz5ekxJTAjBgkqhkiG9w0BCRUxFgQUSaygGzVctGIRHvpL5023uWOQlKowLTAhMAkGBSsOAwIaBQAEFCyRfTx7qNd2GW8Qew7oBLqk7ij5BAj/9rupBQ02LQ==";
        /// <summary>
        /// The issuing certificate. MakeCms adds it to the signer's Certificates, so it is carried
        /// in the CMS alongside the signer certificate.
        /// </summary>
        private const string CaCer = "MIICvzCCAiigAwIBAgIUOUvaEJGSKfMJzCHekiYIa0SJXnYwDQYJKoZIhvcNAQELBQAwgYAxCzAJBgNVBAYTAkJZMREwDwYDVQQKDAjQndCm0K3QozFeMFwGA1UEAwxV0KDQtdGB0L/Rg9Cx0LvQuNC60LDQvdGB0LrQuNC5INGD0LTQvtGB0YLQvtCy0LXRgNGP0Y7RidC40Lkg0YbQtdC90YLRgCDQk9C+0YHQodCj0J7QmjAgFw0yNjEyMTgxMTQyNTNaGA8yMTI2MTEyNDExNDI1M1owgYAxCzAJBgNVBAYTAkJZMREwDwYDVQQKDAjQndCm0K3QozFeMFwGA1UEAwxV0KDQtdGB0L/Rg9Cx0LvQuNC60LDQvdGB0LrQuNC5INGD0LTQvtGB0YLQvtCy0LXRgNGP0Y7RidC40Lkg0YbQtdC90YLRgCDQk9C+0YHQodCj0J7QmjCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAyRP/ey6S97VEaEcFuvUraraMK+MCasJMdHgKiD0QyCmcQN1qQP+k4NvnknOQuLsqrOGnCzyh73yu3rQXZimwzNm7ltVju8c+T/yzgUh/wJAxEVGT3whAmYDikSsHGpaMI2maXm2NCqxoU/H9fz2haDq1BHKvNz7WPqaTTqpYk1cCAwEAAaMyMDAwDwYDVR0TAQH/BAUwAwEB/zAdBgNVHQ4EFgQU1cbnXu+Ajr6Wl7eqErka1w0MW8MwDQYJKoZIhvcNAQELBQADgYEAasCjvMSjUqLU7mSTUKTGC5jVl1uQfXA67CJcoSINIMvhWPEaeksdvfjkymVvVMIvVsGKZf5DjJj/k6e7kZY6jd3IbOVslyotYdHIw0k65w+Z5qctN7x/G9Fk8kcIO3bpowNDs91b5cuElIhdY1tvelYxZO+Cw3M616b+i9mNV6E=";
        /// <summary>
        /// Fixed UTC time. The assertions compare the values read back with ToLocalTime, so the
        /// code under test is expected to return local time.
        /// </summary>
        private static readonly DateTime SigningTime = new DateTime(2027, 3, 1, 10, 20, 30, DateTimeKind.Utc);

        /// <summary>
        /// Returns the encoded detached CMS over the UTF-8 bytes of the same text that AvestTests
        /// writes. As a result, it verifies against such a file.
        /// </summary>
        internal static byte[] MakeCms()
        {
            // WholeChain asks SignedCms to include the signer's chain.
            var signer = new CmsSigner(new X509Certificate2(Convert.FromBase64String(LeafPfx), string.Empty)) { IncludeOption = X509IncludeOption.WholeChain };
            signer.Certificates.Add(new X509Certificate2(Convert.FromBase64String(CaCer)));
            // The signing time goes in as a signed attribute, and the tests expect exactly this
            // time back from the readers.
            signer.SignedAttributes.Add(new Pkcs9SigningTime(SigningTime));
            // Passing true makes the signature detached: the content is not embedded in the
            // encoded message.
            var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes("документ")), true);
            cms.ComputeSignature(signer);
            return cms.Encode();
        }

        [Fact]
        public void GetSignInfoBySigFile_ReadsSignerCertAndTime()
        {
            var sigFile = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(sigFile, MakeCms());
                var info = CriptoUtils.GetSignInfoBySigFile(sigFile);

                Assert.Equal("1234ABCD", info.CertSerial);
                Assert.Equal("Ivanov Ivan Ivanovich", info.CertOwnerAndCompany);
                Assert.Equal(SigningTime.ToLocalTime(), info.SignTime);
                // The signing time must fall inside the validity period of the certificate read
                // from the same CMS.
                Assert.True(info.CertValidFrom <= info.SignTime && info.SignTime <= info.CertValidTo);

                // повторяющийся ключ имени (два OU) не теряет владельца
                info.SetSubj(new[] { "OU=Отдел", "OU=Управление", "SN=Petrov", "G=Petr" });
                Assert.EndsWith("Petrov Petr", info.CertOwnerAndCompany);
            }
            finally
            {
                File.Delete(sigFile);
            }
        }

        [Fact]
        public void ExtractSignerInfoAndSigningTime_GosSuokSigner_NameAndCompany()
        {
            // The whole CMS is passed as Base64. The owner comes back as surname, a comma and the
            // organisation, and err stays null on success.
            Assert.True(PkcsUtils.ExtractSignerInfoAndSigningTime(Convert.ToBase64String(MakeCms()), out var owner, out var time, out var err));
            Assert.Equal("Ivanov, OOO Test", owner);
            Assert.Equal(SigningTime.ToLocalTime(), time);
            Assert.Null(err);

            // Three arbitrary bytes do not form a CMS. The method returns false and reports
            // through err rather than throwing.
            Assert.False(PkcsUtils.ExtractSignerInfoAndSigningTime(Convert.ToBase64String(new byte[] { 1, 2, 3 }), out owner, out time, out err));
            Assert.NotNull(err);
        }

        [Fact]
        public void IsOfficialEdsBase64_ChainEndsAtGosSuok_EmptyMarkerIsNot()
        {
            // Base64 of the CMS from MakeCms counts as official. Base64 of a plain text marker
            // does not, even though it decodes cleanly.
            Assert.True(CriptoUtils.IsOfficialEdsBase64(Convert.ToBase64String(MakeCms())));
            Assert.False(CriptoUtils.IsOfficialEdsBase64(Convert.ToBase64String(Encoding.UTF8.GetBytes("empty_mss_blob"))));
        }
    }
}
