/*
 * Static helpers shared across the application: an event for when the receive stream goes down, a
 * ForceExit flag, a license-based option copied into SharedVariables, and a loader for tray state
 * icons.
 */
using SelleVex.GeneralViewModels;
using SelleVex.Loggers;
using SelleVex.Parameters;
using SelleVex.UI.MessageBox;
using System;
using System.Drawing;
using System.Windows;

namespace SELLEVEX
{
    internal static class TempStatic
    {
        public static event EventHandler<string> OnReceiveStreamDown;

        public static bool ForceExit;

        public static void PrepareAdditionalOptions()
        {
            SharedVariables.ContainsOAIS = LicenseChecker.Contains_OAIS_ANY;
        }

        public static void RaiseOnReceiveStreamDown(string reason)
        {
            // Raised with a null sender; nothing happens when there are no subscribers.
            OnReceiveStreamDown?.Invoke(null, reason);
        }

        /// <summary>
        /// Builds the resource path from the numeric state and the configured icon set. State value
        /// 2 with IconSet 1 gives "/Images/AppIcons/State2_Color1.ico". Any failure, such as a
        /// missing resource, returns null, so callers must handle a null icon.
        /// </summary>
        public static Icon GetStateIcon(AppIconKind state)
        {
            try
            {
                return new Icon(
                        Application.GetResourceStream(new Uri(
                            $"/Images/AppIcons/State{(int)state}_Color{SharedSettings.Current.IconSet}.ico", UriKind.Relative)).Stream);
            }
            catch { return null; }
        }
    }
}
