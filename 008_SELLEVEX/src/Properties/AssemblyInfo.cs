// The tests (tests/SELLEVEX.Tests) call the program's own internal classes (sending, cleanup, unloading).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SELLEVEX.Tests")]
