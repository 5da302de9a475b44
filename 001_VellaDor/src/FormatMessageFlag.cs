/*
 * dwFlags bits for the Win32 FormatMessage call, combined with OR: FROM_SYSTEM | IGNORE_INSERTS
 * gives 0x1200.
 */
namespace VellaDor;

// перечисление для пре-форматирования кодов ошибок в строки
public enum FormatMessageFlag : uint
{
	ALLOCATE_BUFFER	 = 0x00000100,
	IGNORE_INSERTS	 = 0x00000200,
	FROM_SYSTEM		 = 0x00001000,
	ARGUMENT_ARRAY	 = 0x00002000,
	FROM_HMODULE = 0x00000800,
	FROM_STRING  = 0x00000400,
}
