namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    enum GosKind
    {
        /// <summary>
        /// Операция не применена
        /// </summary>
        OperationNotApplied,
        /// <summary>
        /// Отрицательное уведомление
        /// </summary>
        ReceiptFailed,
        /// <summary>
        /// Положительное уведомление
        /// </summary>
        ReceiptGood
    }
}
