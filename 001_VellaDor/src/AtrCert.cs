using System;
using System.Collections.Generic;

namespace VellaDor
{
    /// <summary>
    /// Атрибутный сертификат (АС)
    /// </summary>
    public sealed class AtrCert : _BaseCert
    {
        private readonly List<string> _items = new List<string>();

        internal AtrCert(IntPtr handle, byte[] blob, string serialNumber, string baseSerial, DateTime? notBefore, DateTime? notAfter)
            : base(handle, blob, serialNumber)
        {
            BaseSerial = baseSerial;
            NotBefore = notBefore;
            NotAfter = notAfter;
        }

        /// <summary>
        /// Серийный номер СОК, для которого выпущен АС
        /// </summary>
        public string BaseSerial { get; private set; }

        public DateTime? NotBefore { get; }

        public DateTime? NotAfter { get; }

        /// <summary>
        /// Атрибуты в виде "OID=значение"
        /// </summary>
        public string Attributes { get; private set; }

        private bool _FlagIsChecked;
        public bool FlagIsChecked
        {
            get { return _FlagIsChecked; }
            set { SetPropertyCustom(ref _FlagIsChecked, value); }
        }

        internal void AddItem(string oid, string value)
        {
            _items.Add($"{oid}={value}");
        }

        /// <summary>
        /// Серийные номера - к виду СОК (шестнадцатеричные, без пробелов, в верхнем регистре), атрибуты - в строку
        /// </summary>
        internal void FillSerialAndAttributes()
        {
            SerialNumber = SerialNumber?.Replace(" ", string.Empty).ToUpperInvariant();
            BaseSerial = BaseSerial?.Replace(" ", string.Empty).ToUpperInvariant();
            Attributes = string.Join("; ", _items);
        }
    }
}
