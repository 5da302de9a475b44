// Замена COM-библиотеки типов EOSENVIRONMENTLib толстого клиента СЭД (RawData, Notifications CLSID 6775E4A9-2D59-11D4-8FED-0050BAB081E1).
// Библиотеки нет ни в репозитории, ни в реестре пакетов: здесь объявлены только члены, которые вызывает SylaVia.
// Без установленного толстого клиента объекты не создаются (как у COM: класс не зарегистрирован).
using System.Runtime.InteropServices;

namespace EOSENVIRONMENTLib
{
    public class RawData
    {
        public RawData() => throw Unavailable.Error();

        public bool KeyExists(string key) => throw Unavailable.Error();
        public void Clear() => throw Unavailable.Error();
        public void OpenDELO() => throw Unavailable.Error();
        public int GetKeysCount() => throw Unavailable.Error();
        public void DropKey(string key) => throw Unavailable.Error();
        public void PushValue(string key, string value) => throw Unavailable.Error();
    }

    public class Notifications
    {
        public Notifications() => throw Unavailable.Error();

        public void Notify(string message, int wParam, int code, int lParam) => throw Unavailable.Error();
    }

    internal static class Unavailable
    {
        internal static COMException Error() => new COMException("Библиотека EOSENVIRONMENTLib толстого клиента СЭД не установлена", unchecked((int)0x80040154));
    }
}
