using System;
using System.IO;
using System.Linq;
using VellaDor;
using VellaDor.CryptAPI.Avest;
using Xunit;

namespace SELLEVEX.Tests.Crypto
{
    /// <summary>
    /// Подключение, список сертификатов, подпись файла, её проверка и разбор через Avest (стенд stubs/EdCrypto); хеш BELT
    /// </summary>
    [Collection("Avest")]
    public class AvestTests
    {
        /// <summary>
        /// Injected by xUnit from the collection fixture. Only ConnectResult is read from it;
        /// everything else goes through static APIs.
        /// </summary>
        private readonly AvestFixture _avest;

        public AvestTests(AvestFixture avest)
        {
            _avest = avest;
        }

        /// <summary>
        /// Returns the path of a freshly signed temp file and passes the signing certificate back
        /// through cert. Single throws unless exactly one Private-kind certificate exists. That
        /// certificate's attribute certificates are passed to CreateSign4, and
        /// CreateSign4_MakesASignatureThatVerifiesAndParses checks that they come back from the
        /// parsed signature.
        /// </summary>
        private static string SignNewFile(out StdCert cert)
        {
            var dat = Path.GetTempFileName();
            File.WriteAllText(dat, "документ");
            cert = AvCertificates.GetCertificates().Single(x => x.Kind == StdCertKind.Private);
            var result = AvSigner.CreateSign4(dat, dat + ".p7s", cert, cert.AttribCertificates);
            Assert.Equal(AvCmResult.AVCMR_SUCCESS, result.Code);
            return dat;
        }

        [Fact]
        public void Connect_LogsInToTheStore()
        {
            // The fixture keeps the result of its single connect. The static connector must also
            // report itself connected and hold a non-zero handle.
            Assert.Equal(AvCmResult.AVCMR_SUCCESS, _avest.ConnectResult);
            Assert.True(AvConnector.Connected);
            Assert.NotEqual(IntPtr.Zero, AvConnector.HC);
        }

        [Fact]
        public void GetCertificates_ListsPersonalAndIdCardCertificatesWithTheirACs()
        {
            var certs = AvCertificates.GetCertificates();

            // Exactly two certificates are expected: one Private and one Network kind.
            // KpSignerTests signs with the Network-kind certificate.
            Assert.Equal(2, certs.Length);
            Assert.Equal("Иванов Иван Иванович", certs.Single(x => x.Kind == StdCertKind.Private).HolderName);
            Assert.Single(certs, x => x.Kind == StdCertKind.Network);
            foreach (var cert in certs)
            {
                Assert.True(cert.AvIsValid, cert.AvValidError);
                // Each certificate must carry exactly one attribute certificate, linked back
                // through BaseSerial to the holder's serial number.
                var ac = Assert.Single(cert.AttribCertificates);
                Assert.Equal(cert.SerialNumber, ac.BaseSerial);
                Assert.True(ac.AvIsValid, ac.AvValidError);
                Assert.Contains("Стенд СМДО", ac.Attributes);
            }
        }

        [Fact]
        public void CreateSign4_MakesASignatureThatVerifiesAndParses()
        {
            var dat = SignNewFile(out var cert);
            try
            {
                // The verifier and the internal parser are separate paths, and both must accept
                // the same pair of files.
                Assert.Equal(AvCmResult.AVCMR_SUCCESS, AvVerifier.AvVerifyEdsAsFile(dat, dat + ".p7s").Code);

                var sign = Assert.Single(AvestFixture.Parse(dat, dat + ".p7s").Signs);
                Assert.Equal(VerifyIconKind.ok, sign.VerifyIcon);
                // The signing time is compared with local DateTime.Now within one minute either
                // way, so a fixed or UTC-shifted time would fail.
                Assert.InRange(sign.SignDateTime.Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
                // The first certificate of the parsed signature is the signer's. Its single
                // attribute certificate must be the one passed to CreateSign4.
                Assert.Equal(cert.SerialNumber, sign.Certs[0].SerialNumber);
                Assert.Equal(cert.AttribCertificates[0].SerialNumber, Assert.Single(sign.Certs[0].AttribCertificates).SerialNumber);
            }
            finally
            {
                File.Delete(dat);
                File.Delete(dat + ".p7s");
            }
        }

        [Fact]
        public void ChangedFile_IsRefused()
        {
            var dat = SignNewFile(out _);
            try
            {
                // Appending text after signing makes the content differ from what was signed. The
                // verifier code and the parsed icon must then both report failure.
                File.AppendAllText(dat, " с правкой");

                Assert.Equal(AvCmResult.AVCMR_SIGN_INVALID, AvVerifier.AvVerifyEdsAsFile(dat, dat + ".p7s").Code);
                var sign = Assert.Single(AvestFixture.Parse(dat, dat + ".p7s").Signs);
                Assert.False(sign.AvIsValid);
                Assert.Equal(VerifyIconKind.failed, sign.VerifyIcon);
            }
            finally
            {
                File.Delete(dat);
                File.Delete(dat + ".p7s");
            }
        }

        [Fact]
        public void IncomingSignature_ByACertificateOutsideTheStore_IsRefused()
        {
            var dat = SignNewFile(out _);
            var foreign = Path.GetTempFileName();
            try
            {
                // VerifySig returns null when the signature checks out against the store.
                Assert.Null(SelleVex.Crypto.CriptoUtils.VerifySig(dat, dat + ".p7s"));

                // The file is rewritten with the exact text that MakeCms signs, so the foreign CMS
                // is valid over this content. Only the origin of its certificate can then cause
                // the error code expected below.
                File.WriteAllText(dat, "документ");
                File.WriteAllBytes(foreign, SignatureInfoTests.MakeCms()); // подпись верна, но сертификат не от УЦ хранилища
                Assert.Equal(SelleVex.Crypto.CriptoUtils.CONST_SIG_ERROR_INVALID_ECP, SelleVex.Crypto.CriptoUtils.VerifySig(dat, foreign));
            }
            finally
            {
                File.Delete(dat);
                File.Delete(dat + ".p7s");
                File.Delete(foreign);
            }
        }

        [Fact]
        public void BeltHash_OfAFileAndItsCheck()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "содержимое");
                var hash = BeltCalculator.CalcBeltOfFile(file);

                // A 64-digit uppercase hex string encodes 32 bytes.
                Assert.Matches("^[0-9A-F]{64}$", hash);
                Assert.True(BeltCalculator.CheckHashOfFile(file, hash));
                // The test expects the string to hash the same as the file written from it.
                Assert.True(BeltCalculator.CheckHashContent("содержимое", hash));
                File.AppendAllText(file, "!");
                // A single appended character changes the hash, so the old value must no longer
                // match.
                Assert.False(BeltCalculator.CheckHashOfFile(file, hash));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
