/*
 * Lists journal entry kinds; the default value zero names no kind.
 */
namespace SylaVia
{
	public enum JournalKind
	{
		кандидат_для_передачи_документа = 1,
		запись_о_передаче_документа,
		запись_о_списании_документа_в_дело,
		запись_об_уничтожении_документа,
	}
	

}
