/*
 * Reads the signing client's state from the running process list, the registry and its INI file,
 * and returns it as a KpDetails. The process must run and its install directory must be found and
 * exist; otherwise IsRunning is false, the device is Unknoun and the reader is empty. The device
 * and reader come from the [last_token] and [idcard] sections of config/NTClientSoftware.ini.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GarbeVio;
using Microsoft.Win32;

namespace VellaDor.CryptAPI.KP
{
  public static class KpProcessLogic
  {
    public static KpDetails GetDetails()
    {
      var kpProcess = Process.GetProcessesByName("ntclientsoftware")?.FirstOrDefault();

      if (kpProcess == null)
      {
        return new KpDetails(false, KpDeviceKind.Unknoun, string.Empty);
      }

      var ntClientDir = FindNtClientDirectory();
      // A running process whose install folder cannot be found is still reported as not running.
      if (string.IsNullOrEmpty(ntClientDir))
      {
        return new KpDetails(false, KpDeviceKind.Unknoun, string.Empty);
      }

      var iniFile = IniParser.Parse(Path.Combine(ntClientDir, "config", "NTClientSoftware.ini"));

      string tokenDevice = null;
      // TryGetValue leaves tokenDevice null when the section or key is absent, and the
      // null-coalescing below turns that into an empty string.
      iniFile.Sections.FirstOrDefault(x => x.Caption.EqualsIgnoreCase("[last_token]"))?.Values.TryGetValue("name", out tokenDevice);

      var device = KpDeviceKind.Unknoun;

      // Matching trims the value and ignores case, so " ID_Card " maps to IdCard, while any other
      // value stays Unknoun.
      switch ((tokenDevice ?? string.Empty).Trim().ToLower())
      {
        case "avpass":
          device = KpDeviceKind.AvPass;
          break;
        case "id_card":
          device = KpDeviceKind.IdCard;
          break;
      }

      string readerName = null;
      iniFile.Sections.FirstOrDefault(x => x.Caption.EqualsIgnoreCase("[idcard]"))?.Values.TryGetValue("reader", out readerName);

      return new KpDetails(true, device, readerName ?? string.Empty);
    }

    private static string FindNtClientDirectory()
    {
      // The per-user uninstall entries are searched first; the machine-wide ones are searched only
      // when the first search gives nothing.
      var ntClientDir = FindInBrach(Registry.CurrentUser);
      if (string.IsNullOrEmpty(ntClientDir))
      {
        ntClientDir = FindInBrach(Registry.LocalMachine);
      }

      return !string.IsNullOrEmpty(ntClientDir) && Directory.Exists(ntClientDir)
        ? ntClientDir
        : null;
    }

    private static string FindInBrach(RegistryKey rk)
    {
      string path = null;
      try
      {
        var sk = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        using (var regKey = rk.OpenSubKey(sk))
        {
          if (regKey == null)
          {
            return null;
          }

          // Each uninstall subkey is checked until DisplayName equals "nt client software"
          // ignoring case. The first match's InstallLocation is taken, or an empty string if it is
          // missing.
          foreach (var name in regKey.GetSubKeyNames())
          {
            using (var subkeyPr = regKey.OpenSubKey(name))
            {
              var dispName = subkeyPr.GetValue("DisplayName")?.ToString() ?? string.Empty;

              if (dispName.EqualsIgnoreCase("nt client software"))
              {
                path = subkeyPr.GetValue("InstallLocation")?.ToString() ?? string.Empty;
                break;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Registry errors are shown to the user and not rethrown, so the method then returns null
        // or any path already found.
        EdMessageBox.ShowError(ex.Message, "Поиск NTClientSoftware");
      }

      return path;
    }
  }

  /// <summary>
  /// Mutable snapshot of the client state, built once per GetDetails call.
  /// </summary>
  public struct KpDetails
  {
    public bool IsRunning;
    public KpDeviceKind Device;
    public string ReaderName;

    internal KpDetails(bool isRunning, KpDeviceKind device, string readerName)
    {
      IsRunning = isRunning;
      Device = device;
      ReaderName = readerName;
    }
  }
}
