/*
 * Carries one check outcome: the error-icon flag, the error text and whether sending is allowed,
 * summarised by ToString.
 */
namespace SelleVex.Controller
{
    public class CheckResultItem
    {
        /// <param name="showErrorIcon">показывать ошибку</param>
        /// <param name="errText">текст ошибки</param>
        /// <param name="isCanSend">можно отправлять</param>
        public CheckResultItem(bool showErrorIcon, string errText, bool isCanSend)
        {
            ShowErrorIcon = showErrorIcon;
            ErrText = errText;
            IsCanSend = isCanSend;
        }


        /// <summary>
        /// The constructor leaves this null.
        /// </summary>
        public string DocInfo { get; set; }

        public bool ShowErrorIcon { get; set; }

        public string ErrText { get; set; }

        public bool IsCanSend { get; set; }

        public override string ToString()
        {
            // Reports no errors only if the icon flag is off and the text is null or empty.
            return !ShowErrorIcon && string.IsNullOrEmpty(ErrText) ? "Без ошибок" : "Есть ошибки";
        }
    }
}
