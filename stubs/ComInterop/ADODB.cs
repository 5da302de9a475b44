// Замена библиотеки типов ADODB (Microsoft ActiveX Data Objects): её сборки-обёртки нет ни в ReferenceAssemblies, ни в реестре пакетов.
// Объекты ADODB отдаёт только COM-объект EApi.Head; здесь объявлены только члены, которые вызывает SylaVia.
namespace ADODB
{
    public interface Command
    {
        Parameter CreateParameter(string Name, DataTypeEnum Type, ParameterDirectionEnum Direction, int Size, object Value);
        Parameters Parameters { get; }
    }

    public interface Parameters
    {
        void Append(object Object);
        Parameter this[object Index] { get; }
    }

    public interface Parameter
    {
        dynamic Value { get; set; }
    }

    public interface Recordset
    {
    }

    public interface Record
    {
    }

    // Значения — как в библиотеке типов ADO (msado15)
    public enum DataTypeEnum
    {
        adSmallInt = 2,
        adInteger = 3,
        adChar = 129,
        adDBTimeStamp = 135,
        adVarChar = 200,
        adLongVarChar = 201,
        adLongVarBinary = 205
    }

    public enum ParameterDirectionEnum
    {
        adParamInput = 1,
        adParamInputOutput = 3
    }
}
