/*
 * Row describing one stored package that is a candidate for deletion. It records the source table,
 * the database id, dates, registration data, the message GUID and the sender. It also carries a
 * short table label for display and a numeric hidden level taken from the HiddenLevelKind passed
 * in. The cleanup task works with lists of these rows.
 */
using SelleVex.Enumerates;
using SelleVex.GeneralViewModels;
using System;

namespace SELLEVEX
{
    internal sealed class PackageToDeleteVM
        : BaseBindableViewModel
    {
        private TableKind _Table;

        public PackageToDeleteVM(
            TableKind table, 
            int id, 
            DateTime createDate,
            string caption,
            string packageId,
            string regNumber,
            DateTime? regDate,
            string messageGuid,
            string senderOrg,
            HiddenLevelKind hlk)
        {
            // Assigning through the Table setter also fills TableStr.
            Table = table;
            Id = id;
            CreateDate = createDate;
            Caption = caption;
            PackageId = packageId;
            RegNumber = regNumber;
            RegDate = regDate;
            MessageGuid = messageGuid;
            SenderOrg = senderOrg;
            // HiddenLevel is get-only, so this is the only place it is set: 1 for Скрытый, 2 for
            // Удалён, and it keeps the default 0 for any other kind.
            if(hlk == HiddenLevelKind.Скрытый)
                HiddenLevel = 1;
            if(hlk == HiddenLevelKind.Удалён)
                HiddenLevel = 2;
        }

        public TableKind Table
        {
            get { return _Table; }
            set
            {
                SetPropertyCustom(ref _Table, value);
                // Only the three listed tables get a label. Any other value leaves TableStr
                // unchanged, which is null when this is the first assignment.
                switch (value)
                {
                    case TableKind.in_message:
                        TableStr = "Вх. пакет";
                        break;
                    case TableKind.in_receipt_failed:
                        TableStr = "Вх. сб. квит.";
                        break;
                    case TableKind.out_message:
                        TableStr = "Исх. пакет";
                        break;
                }
            }
        }

        /// <summary>
        /// Plain property with no change notification; it is refreshed only through the Table
        /// setter.
        /// </summary>
        public string TableStr
        {
            get;
            set;
        }

        public int Id
        {
            get;
            set;
        }

        public DateTime CreateDate
        {
            get;
            set;
        }

        public string Caption
        {
            get;
            set;
        }

        public string PackageId
        {
            get;
            set;
        }

        public string SenderOrg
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

        public string MessageGuid
        {
            get;
            set;
        }

        public int HiddenLevel
        {
            get;
        }
    }
}
