using System;

namespace VellaDor
{
    /// <summary>
    /// Общее для СОК и атрибутного сертификата
    /// </summary>
    public abstract class _BaseCert : BaseHandler
    {
        protected _BaseCert(IntPtr handle, byte[] blob, string serialNumber)
        {
            Handle = handle;
            Blob = blob;
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// Сертификат в DER
        /// </summary>
        public byte[] Blob { get; }

        public string SerialNumber { get; protected set; }
    }
}
