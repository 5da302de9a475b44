// Замена COM-библиотеки типов EApi толстого клиента СЭД (coclass Head, CLSID 21BDDC4B-55FE-11D1-B41D-0800099D6A49).
// Библиотеки нет ни в репозитории, ни в реестре пакетов: здесь объявлены только члены, которые вызывает SylaVia,
// значения VARIANT — как dynamic. Без установленного толстого клиента создать Head нельзя (как у COM: класс не зарегистрирован).
using System.Collections;
using System.Runtime.InteropServices;

namespace EApi
{
    public class Head
    {
        public Head() => throw Unavailable.Error();

        public bool OpenWithParams(string user, string password) => throw Unavailable.Error();
        public void LoadSettings(string iniPath) => throw Unavailable.Error();
        public bool OpenWithParamsEx(string server, string owner, string user, string password) => throw Unavailable.Error();
        public void Close() => throw Unavailable.Error();
        public ResultSet GetResultSet() => throw Unavailable.Error();
        public dynamic GetCriterion(string name) => throw Unavailable.Error();
        public ADODB.Command GetProc(string name) => throw Unavailable.Error();
        public void ExecuteProc(ADODB.Command proc) => throw Unavailable.Error();
        public dynamic UserInfo => throw Unavailable.Error();
        public dynamic ServerToDay => throw Unavailable.Error();
        public int ErrCode => throw Unavailable.Error();
        public string ErrText => throw Unavailable.Error();
    }

    public interface ResultSet
    {
        dynamic Source { get; set; }
        void Fill();
        int Count { get; }
        dynamic this[int index] { get; }
        dynamic GetRecordset(string sql);
        int ErrCode { get; }
        string ErrText { get; }
    }

    public interface UserCard
    {
        CardIndex CardIndex { get; set; }
        bool Main { get; set; }
        dynamic this[string right] { get; }
    }

    public interface CardIndex
    {
        dynamic Cab { get; set; }
        dynamic DCode { get; set; }
        dynamic ErrCode { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
    }

    public interface Cabinet
    {
        dynamic Isn { get; set; }
    }

    public interface User
    {
        dynamic Depart { get; set; }
        dynamic Id { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
    }

    public interface Files
    {
        dynamic Contents { get; set; }
        dynamic Date_CR { get; set; }
        dynamic Descript { get; set; }
        dynamic EDS { get; set; }
        dynamic EDScnt { get; set; }
        dynamic ErrCode { get; set; }
        dynamic ErrText { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
    }

    public interface Contents
    {
        dynamic ErrText { get; set; }
        void Prepare(string path);
        void UnPrepare();
    }

    public interface FileEDS
    {
        dynamic Certificate_Owner { get; set; }
        dynamic Isn { get; set; }
        void SaveToFile(string path);
        dynamic SignDate { get; set; }
        dynamic SignKind { get; set; }
    }

    public interface SignKind
    {
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
        dynamic SignText { get; set; }
    }

    public interface AddProp
    {
        dynamic APIName { get; set; }
        dynamic Owner { get; set; }
        dynamic Type_ { get; set; }
        dynamic UIName { get; set; }
    }

    public interface AddPropCollection : IEnumerable
    {
    }

    public interface Rubric
    {
        dynamic DCode { get; set; }
        dynamic Index { get; set; }
        dynamic IsNode { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
        dynamic Note { get; set; }
        dynamic Parent { get; set; }
    }

    public interface Resolution
    {
        dynamic Author { get; set; }
        dynamic Date_CR { get; set; }
        dynamic FactDate { get; set; }
        dynamic Isn { get; set; }
        dynamic Note { get; set; }
        dynamic PlanDate { get; set; }
        dynamic Reply { get; set; }
        dynamic ReplyCnt { get; set; }
        dynamic ResolDate { get; set; }
        dynamic Text { get; set; }
        dynamic Weight { get; set; }
    }

    public interface Reply
    {
        dynamic Executor { get; set; }
        dynamic FactDate { get; set; }
        dynamic Files { get; set; }
        dynamic FilesCnt { get; set; }
        dynamic Isn { get; set; }
        dynamic Main { get; set; }
        dynamic OrderExec { get; set; }
        dynamic Station { get; set; }
        dynamic Text { get; set; }
    }

    public interface Security
    {
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
        dynamic Note { get; set; }
    }

    public interface CorrespCollection : IEnumerable
    {
    }

    public interface Correspondent
    {
        dynamic Consists { get; set; }
        dynamic Contents { get; set; }
        dynamic Isn { get; set; }
        dynamic Kind { get; set; }
        dynamic Note { get; set; }
        dynamic Organiz { get; set; }
        dynamic OutDate { get; set; }
        dynamic OutNum { get; set; }
        dynamic Sign { get; set; }
    }

    public interface Organiz
    {
        dynamic Address { get; set; }
        dynamic DCode { get; set; }
        dynamic EMAIL { get; set; }
        dynamic INN { get; set; }
        dynamic IsNode { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
        dynamic New_ContCnt { get; set; }
        dynamic New_Contact { get; set; }
        dynamic Note { get; set; }
        dynamic Parent { get; set; }
        dynamic PostIndex { get; set; }
        Regions Region { get; set; }
    }

    public interface Contacts
    {
        dynamic Phone { get; set; }
        dynamic Post { get; set; }
        dynamic Surname { get; set; }
    }

    public interface Regions
    {
        dynamic DCode { get; set; }
        int ErrCode { get; set; }
        dynamic IsNode { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
        dynamic OKATO { get; set; }
        dynamic Parent { get; set; }
    }

    public interface DocGroup
    {
        dynamic DCode { get; set; }
        dynamic IsNode { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
        dynamic Parent { get; set; }
        dynamic RcKind { get; set; }
    }

    public interface RcOut
    {
        dynamic Personsigns { get; set; }
    }

    public interface RcIn
    {
        dynamic Addresses { get; set; }
        dynamic Addressescnt { get; set; }
    }

    public interface Signs
    {
        dynamic Isn { get; set; }
        dynamic Who_sign { get; set; }
    }

    public interface Department
    {
        dynamic CBPrintInfo { get; set; }
        dynamic CBPrintInfoExist { get; set; }
        dynamic DCode { get; set; }
        dynamic IsNode { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
        dynamic Parent { get; set; }
        dynamic Post { get; set; }
        dynamic Surname { get; set; }
    }

    public interface CBPrintInfo
    {
        dynamic Name { get; set; }
        dynamic Patron { get; set; }
        dynamic Surname { get; set; }
    }

    public interface AddressesCollection : IEnumerable
    {
    }

    public interface Addr
    {
        dynamic Addressee { get; set; }
        dynamic Delivery { get; set; }
        dynamic Isn { get; set; }
        dynamic KindAddr { get; set; }
        dynamic Note { get; set; }
        dynamic REG_DATE { get; set; }
        dynamic REG_N { get; set; }
        dynamic SendDate { get; set; }
    }

    public interface LinksCollection : IEnumerable
    {
    }

    public interface LinkRef
    {
        dynamic Isn { get; set; }
        dynamic RcKind { get; set; }
        dynamic RcLink { get; set; }
        dynamic TypeLink { get; set; }
    }

    public interface Link
    {
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
    }

    public interface Category
    {
        dynamic ErrCode { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
    }

    public interface Citizen
    {
        dynamic Address { get; set; }
        dynamic Category { get; set; }
        dynamic City { get; set; }
        dynamic EMAIL { get; set; }
        dynamic INN { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
        dynamic Note { get; set; }
        dynamic Phone { get; set; }
        dynamic PostIndex { get; set; }
        Regions Region { get; set; }
        dynamic SNILS { get; set; }
        dynamic Status { get; set; }
        dynamic StatusCnt { get; set; }
    }

    public interface Delivery
    {
        dynamic ErrCode { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
    }

    public interface Author
    {
        dynamic Citizen { get; set; }
    }

    public interface Status
    {
        dynamic DCode { get; set; }
        dynamic IsNode { get; set; }
        dynamic Isn { get; set; }
        dynamic Name { get; set; }
        dynamic Note { get; set; }
        dynamic Parent { get; set; }
    }

    public interface Base
    {
        dynamic ErrCode { get; set; }
        dynamic ErrText { get; set; }
    }

    public interface IBase
    {
    }

    internal static class Unavailable
    {
        internal static COMException Error() => new COMException("Библиотека EApi толстого клиента СЭД не установлена", unchecked((int)0x80040154));
    }
}
