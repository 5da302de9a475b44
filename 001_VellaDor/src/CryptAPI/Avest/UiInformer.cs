/*
 * Opens the Avest information window for an object handle. An error box with the code's
 * description and name appears unless the call succeeded or the user cancelled.
 */
using System;
using GarbeVio;

namespace VellaDor.CryptAPI.Avest
{
    /// <summary>
    /// Окно сведений Avest об объекте (сертификат, АС, подпись)
    /// </summary>
    public static class UiInformer
    {
        public static void ShowInfo(IntPtr handle)
        {
            var res = EdCrypto.AvCmShowObjectInfo(handle, "Сведения об объекте", string.Empty, "Закрыть");
            if (res != AvCmResult.AVCMR_SUCCESS && res != AvCmResult.AVCMR_USER_CANCEL)
            {
                EdMessageBox.ShowError($"{res.GetDescriptionV2()} ({res})", "Сведения об объекте");
            }
        }
    }
}
