/*
 * Holds one row of a package cleanup report: when cleaning ran, who ran it and from which host,
 * the date range, the cleaning type, and how many packages were found and deleted. The values are
 * plain auto-properties that never go through SetPropertyCustom, so they should be filled in
 * before the row is shown.
 */
using SelleVex.GeneralViewModels;
using System;

namespace SELLEVEX
{
    public sealed class DelReportItem
        : BaseBindableViewModel
    {
        #region /// С В О Й С Т В А ///
        public DateTime? StartCleaning
        {
            get;
            set;
        }

        public DateTime? FinishCleaning
        {
            get;
            set;
        }

        /// <summary>
        /// IsError, PackagesDeleted and StopByUser are kept as display text, not as bool values.
        /// </summary>
        public string IsError
        {
            get;
            set;
        }

        public int UserId
        {
            get;
            set;
        }

        public string UserLogin
        {
            get;
            set;
        }

        public string Host
        {
            get;
            set;
        }

        public DateTime? StartDate
        {
            get;
            set;
        }
        public DateTime? FinishDate
        {
            get;
            set;
        }

        public string TypeCleaning
        {
            get;
            set;
        }

        public int NumberOfPackages
        {
            get;
            set;
        }

        public string PackagesDeleted
        {
            get;
            set;
        }

        public string StopByUser
        {
            get;
            set;
        }
        #endregion
    }
}
