/*
 * View model for one incoming package. PackageId and ConfirmId are fixed in the constructor. The
 * sender, dates, registration details, file statistics and result code are filled in afterwards.
 * Only PackageType raises a change through SetPropertyCustom; the other setters do not notify, so
 * they need their values before binding.
 */
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using System;

namespace SELLEVEX
{
    internal sealed class IncomePackageVM
        : BaseBindableViewModel
    {
        private PackageTypeKind _PackageType;

        public IncomePackageVM(string packageId, string confirmId)
        {
            PackageId = packageId;
            ConfirmId = confirmId;
        }

        public string PackageId
        {
            get;
        }

        public string ConfirmId
        {
            get;
        }

        public string From
        {
            get;
            set;
        }

        public DateTime DateSent
        {
            get;
            set;
        }

        public DateTime DateIn
        {
            get;
            set;
        }

        public PackageTypeKind PackageType
        {
            get { return _PackageType; }
            set { SetPropertyCustom(ref _PackageType, value); }
        }

        public string SenderId
        {
            get;
            set;
        }

        public string RegNumber
        {
            get;
            set;
        }

        public DateTime? RegDate
        {
            get;
            set;
        }

        /// <summary>
        /// Computed on each read, e.g. FilesCount 3 and FilesTotalSize 120 give "3 (120 KB)". The
        /// size is printed as stored, with no unit conversion here, and a change to either input
        /// raises no notification for this text.
        /// </summary>
        public string FilesInfo
        {
            get { return string.Format("{0} ({1} KB)", FilesCount, FilesTotalSize); }
        }

        public int FilesCount
        {
            get;
            set;
        }

        public long FilesTotalSize
        {
            get;
            set;
        }

        public string Code
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string Source
        {
            get;
            set;
        }
    }
}
