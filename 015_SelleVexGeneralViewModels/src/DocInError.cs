/*
 * Describes an incoming package that failed to load. It is built either from an In_Message record
 * or from separate values, and none of its data can change after construction.
 */
using System;
using SelleVex.MelviliaDatabase ;
using SelleVex.Enumerates ;
using System.Windows ;

namespace SelleVex.GeneralViewModels  
{
    /// <summary>
    /// Входящий реплицированный  документ в мониторе  в состоянии заказ.
    /// с ошибкой загрузки.
    /// </summary>
    public class DocInError : ViewModelBase
       , ISelectableItem
    {
        // Иконка в колонке "Дата" для документов входящего потока - значок "новый повтор".
        public Visibility RepeatIconVisibility { get;  } = Visibility.Hidden;

        public DocInError(  In_Message  poco)
        {
            PackageId=poco.PackageId;
            // A null CREATE_DATE becomes DateTime.MinValue, so ReceiveDate always has a value even
            // for incomplete records.
            ReceiveDate=poco.CREATE_DATE ?? DateTime.MinValue ;
            RepeatType=poco.RepeatType ;
            Reason=poco.Refusal_Reason ;
            UserIdStream=poco.UserIdStream ;

            // Any repeat type other than Поступил_впервые shows the repeat icon. The property is
            // get-only, so only the constructors can set it.
            if (RepeatType != RepeatTypeKind.Поступил_впервые ) RepeatIconVisibility = Visibility.Visible;
        }

        public DocInError(  string  packageId, DateTime receiveDate, RepeatTypeKind repeatType,
            string reason, int userIdStream)
        {
            PackageId=packageId;
            ReceiveDate=receiveDate ;
            RepeatType=repeatType ;
            Reason=reason  ;
            UserIdStream=userIdStream;

            // Same rule as in the other constructor; change both together to keep the icon
            // consistent.
            if (RepeatType != RepeatTypeKind.Поступил_впервые ) RepeatIconVisibility = Visibility.Visible;
        }

        public string PackageId { get; }
        public DateTime ReceiveDate { get; }
        public RepeatTypeKind RepeatType { get; }
        public string Reason { get; }
        public int UserIdStream { get; }

    }
}
