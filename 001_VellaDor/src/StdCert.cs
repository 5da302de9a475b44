using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace VellaDor
{
    /// <summary>
    /// Сертификат открытого ключа (СОК) с его атрибутными сертификатами
    /// </summary>
    public sealed class StdCert : _BaseCert
    {
        internal StdCert(IntPtr handle, byte[] blob, X509Certificate2 x509, string serialNumber, DateTime notBefore, DateTime notAfter)
            : base(handle, blob, serialNumber)
        {
            OriginalCertificate = x509;
            NotBefore = notBefore;
            NotAfter = notAfter;
            HolderName = GetHolderName(x509);
        }

        internal StdCert(byte[] blob, IntPtr handle)
            : this(handle, blob, new X509Certificate2(blob))
        {
        }

        /// <summary>
        /// Сертификат из содержимого, которое принимает X509Certificate2
        /// </summary>
        public StdCert(byte[] blob)
            : this(blob, IntPtr.Zero)
        {
        }

        private StdCert(IntPtr handle, byte[] blob, X509Certificate2 x509)
            : this(handle, blob, x509, x509.GetSerialNumberString(), x509.NotBefore, x509.NotAfter)
        {
        }

        public StdCertKind Kind { get; set; }

        public X509Certificate2 OriginalCertificate { get; }

        public DateTime NotBefore { get; }

        public DateTime NotAfter { get; }

        /// <summary>
        /// Владелец: фамилия и имя (SN, G), а без них - CN
        /// </summary>
        public string HolderName { get; }

        /// <summary>
        /// Дней до окончания срока действия
        /// </summary>
        public int LifeRange => (int)(NotAfter - DateTime.Now).TotalDays;

        /// <summary>
        /// Сертификат самого УЦ ГосСУОК (НЦЭУ), а не пользователя
        /// </summary>
        public bool IsNcesCertificate => EdCryptLogic.IsIssuerGosSUOK(OriginalCertificate.Subject);

        internal readonly List<AtrCert> _AttribCertificates = new List<AtrCert>();

        /// <summary>
        /// Атрибутные сертификаты (заполняются через PushAC)
        /// </summary>
        public AtrCert[] AttribCertificates { get; private set; } = new AtrCert[0];

        private AtrCert _SelectedAC;
        public AtrCert SelectedAC
        {
            get { return _SelectedAC; }
            set { SetPropertyCustom(ref _SelectedAC, value); }
        }

        /// <summary>
        /// Опубликовать собранные атрибутные сертификаты
        /// </summary>
        internal void PushAC()
        {
            AttribCertificates = _AttribCertificates.ToArray();
            OnPropertyChanged(nameof(AttribCertificates));
        }

        private static string GetHolderName(X509Certificate2 x509)
        {
            var rdns = x509.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines)
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string rdn(string key) => rdns.Where(x => x.StartsWith(key + "=")).Select(x => x.Substring(key.Length + 1).Trim('"')).FirstOrDefault();

            var name = $"{rdn("SN")} {rdn("G")}".Trim();
            return string.IsNullOrEmpty(name) ? x509.GetNameInfo(X509NameType.SimpleName, false) : name;
        }
    }
}
