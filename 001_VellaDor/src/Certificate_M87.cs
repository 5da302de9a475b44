/*
 * Plain data holder for certificate details filled in by callers: kind, serial number, holder
 * name, an integer LifeRange and a string array AcSerials. The one-argument constructor sets only
 * SerialNumber.
 */
namespace VellaDor
{
    /// <summary>
    /// Сведения о сертификате
    /// </summary>
    public class Certificate_M87
    {
        public Certificate_M87() { }
        public Certificate_M87(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public StdCertKind Kind { get; set; }

        public string SerialNumber { get; set; }

        public string HolderName { get; set; }

        public int LifeRange { get; set; }

        public string[] AcSerials { get; set; }
    }
}
