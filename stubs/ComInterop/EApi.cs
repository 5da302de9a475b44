// Замена COM-библиотеки типов EApi толстого клиента СЭД (coclass Head, CLSID 21BDDC4B-55FE-11D1-B41D-0800099D6A49).
// Библиотеки нет ни в репозитории, ни в реестре пакетов: здесь объявлены только члены, которые вызывает SylaVia.
using System;
using System.Runtime.InteropServices;

namespace EApi
{
    public class Head
    {
        public Head() => throw Unavailable.Error();
    }

    public interface ResultSet
    {
    }

    public interface UserCard
    {
    }

    public interface CardIndex
    {
    }

    public interface Cabinet
    {
    }

    public interface User
    {
    }

    public interface Files
    {
    }

    public interface Contents
    {
    }

    public interface FileEDS
    {
    }

    public interface SignKind
    {
    }

    public interface AddProp
    {
    }

    public interface AddPropCollection
    {
    }

    public interface Rubric
    {
    }

    public interface Resolution
    {
    }

    public interface Reply
    {
    }

    public interface Security
    {
    }

    public interface CorrespCollection
    {
    }

    public interface Correspondent
    {
    }

    public interface Organiz
    {
    }

    public interface Contacts
    {
    }

    public interface Regions
    {
    }

    public interface DocGroup
    {
    }

    public interface RcOut
    {
    }

    public interface RcIn
    {
    }

    public interface Signs
    {
    }

    public interface Department
    {
    }

    public interface CBPrintInfo
    {
    }

    public interface AddressesCollection
    {
    }

    public interface Addr
    {
    }

    public interface LinksCollection
    {
    }

    public interface LinkRef
    {
    }

    public interface Link
    {
    }

    public interface Category
    {
    }

    public interface Citizen
    {
    }

    public interface Delivery
    {
    }

    public interface Author
    {
    }

    public interface Status
    {
    }

    public interface Base
    {
    }

    public interface IBase
    {
    }

    internal static class Unavailable
    {
        // Так же ведёт себя COM без установленного толстого клиента: класс не зарегистрирован
        internal static COMException Error() => new COMException("Библиотека EApi толстого клиента СЭД не установлена", unchecked((int)0x80040154));
    }
}
