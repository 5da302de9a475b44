// Замена COM-библиотеки типов EOSENVIRONMENTLib толстого клиента СЭД (RawData, Notifications CLSID 6775E4A9-2D59-11D4-8FED-0050BAB081E1).
// Библиотеки нет ни в репозитории, ни в реестре пакетов: здесь объявлены только члены, которые вызывает SylaVia.
using System.Runtime.InteropServices;

namespace EOSENVIRONMENTLib
{
    public class RawData
    {
        public RawData() => throw Unavailable.Error();
    }

    public class Notifications
    {
        public Notifications() => throw Unavailable.Error();
    }

    internal static class Unavailable
    {
        internal static COMException Error() => new COMException("Библиотека EOSENVIRONMENTLib толстого клиента СЭД не установлена", unchecked((int)0x80040154));
    }
}
