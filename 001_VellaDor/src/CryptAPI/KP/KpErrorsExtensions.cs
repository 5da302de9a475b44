/*
 * Looks up a text description for each KpErrors value from a table filled once in the static
 * constructor.
 */
using System.Collections.Generic;
using GarbeVio;

namespace VellaDor.CryptAPI.KP
{
  public static class KpErrorsExtensions
  {
    private static readonly Dictionary<KpErrors, string> _descriptions;

    static KpErrorsExtensions()
    {
      EdEnumExtensions.FillPairs(ref _descriptions);
    }

    public static string GetDescriptionV2(this KpErrors source)
    {
      try
      {
        // An absent key throws KeyNotFoundException, and any such failure falls back to a text
        // with the enum value's name, or its number if the value is undefined.
        return _descriptions[source];
      }
      catch
      {
        return $"Неизвестная ошибка {source}";
      }
    }
  }
}
