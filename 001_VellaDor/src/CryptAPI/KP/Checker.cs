/*
 * Checks, in order, that the signing client process runs, that it is set to use an ID card, that
 * its configured reader is connected and that a card is inserted. The first failed check throws a
 * KpNotReadyException whose message tells the user what to do.
 */
using System;
using System.Linq;

namespace VellaDor.CryptAPI.KP
{
  public static class KpChecker
  {
    public static void CheckKP()
    {
      var details = KpProcessLogic.GetDetails();

      if (!details.IsRunning)
      {
        throw new KpNotReadyException("Необходимо запустить NT Client Software.");
      }

      if (details.Device != KpDeviceKind.IdCard)
      {
        throw new KpNotReadyException("Необходимо настроить NT Client Software на использование ID-карты.");
      }

      using (var terminal = new EdSmartTerminal())
      {
        // The configured reader name must exactly equal one of the connected reader names. An
        // empty name from unreadable configuration therefore fails here.
        if (!terminal.ConnectedReaders.Contains(details.ReaderName))
        {
          throw new KpNotReadyException("Считыватель ID-карт " + details.ReaderName + " не подключен.");
        }

        if (!terminal.IsCardInReader(details.ReaderName))
        {
          throw new KpNotReadyException("Вставьте ID-карту в считыватель.");
        }

        terminal.ReleaseContext();
      }
    }
  }

  public sealed class KpNotReadyException : Exception
  {
    internal KpNotReadyException(string text)
      : base(text)
    {
    }
  }
}
