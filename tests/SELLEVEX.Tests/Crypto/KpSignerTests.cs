/*
 * Signs a file through a stub KP service process using the Network-kind certificate from the
 * shared store, then checks the result with the ordinary verifier. xUnit builds a new instance for
 * each test, so every test starts its own service in the constructor and kills it in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VellaDor;
using VellaDor.CryptAPI.Avest;
using VellaDor.CryptAPI.KP;
using Xunit;

namespace SELLEVEX.Tests.Crypto
{
    /// <summary>
    /// Подпись ID-картой через службу КП: стенд NT Client Software (stubs/KpService) при запуске ставит
    /// свой ini и запись об установке, слушает свободный порт; адрес - в настройке KpUrl
    /// </summary>
    [Collection("Avest")]
    public sealed class KpSignerTests : IDisposable
    {
        private readonly Process _kp;

        public KpSignerTests(AvestFixture avest)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // Port 0 makes the service choose a free port. Output is redirected so its
            // announcement can be read.
            _kp = Process.Start(new ProcessStartInfo(Path.Combine(dir, "ntclientsoftware"), "--port 0") { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until the service writes its first line. The second space-separated
            // word of that line is taken as the URL and stored as KpUrl in the base directory's
            // settings file.
            var url = _kp.StandardOutput.ReadLine().Split(' ')[1];
            File.WriteAllText(Path.Combine(dir, "CertSelectionSettings.json"), "{\"KpUrl\":\"" + url + "\"}");
        }

        public void Dispose()
        {
            _kp.Kill();
            _kp.Dispose();
        }

        [Fact]
        public async Task CreateSignAsync_SignsWithTheIdCardAfterTheEnvironmentCheck()
        {
            var dat = Path.GetTempFileName();
            var sig = dat + ".sig";
            File.WriteAllText(dat, "документ");
            try
            {
                // The environment check runs before any certificate lookup or signing.
                KpChecker.CheckKP();
                var card = AvCertificates.GetCertificates().Single(x => x.Kind == StdCertKind.Network);

                await KpSigner.CreateSignAsync(dat, sig, card, card.AttribCertificates);

                Assert.True(File.Exists(sig));
                Assert.Equal(AvCmResult.AVCMR_SUCCESS, AvVerifier.AvVerifyEdsAsFile(dat, sig).Code);
            }
            finally
            {
                File.Delete(dat);
                File.Delete(sig);
            }
        }
    }
}
