// Замена библиотеки типов ADODB (Microsoft ActiveX Data Objects): её сборки-обёртки нет ни в ReferenceAssemblies, ни в реестре пакетов.
// Объекты ADODB отдаёт только COM-объект EApi.Head; здесь объявлены только члены, которые вызывает SylaVia.
namespace ADODB
{
    public interface Command
    {
    }

    public interface Parameter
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
