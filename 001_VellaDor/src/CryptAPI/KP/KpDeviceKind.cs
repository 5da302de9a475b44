/*
 * Byte-sized device kind codes, with zero meaning unknown.
 */
using VellaDor.CryptAPI.Avest;
using BraroRa;

namespace VellaDor.CryptAPI.KP
{
    public enum KpDeviceKind : byte
    {
        Unknoun = 0,
        AvPass = 1,
        IdCard = 2
    }
}
