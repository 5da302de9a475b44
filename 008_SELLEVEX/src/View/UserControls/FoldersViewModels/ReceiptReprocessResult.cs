namespace SELLEVEX.View.UserControls.FoldersViewModels
{
    enum ReceiptReprocessResult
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
