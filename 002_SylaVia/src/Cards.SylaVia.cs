using System;
using System.Dynamic;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;

namespace SylaVia
{
    /// <summary>
    /// Exception instance used to ROLLBACK previous actions of the current UOW
    /// </summary>
    public sealed class GhostException : Exception
    {
        public GhostException() : base() { }
        public GhostException(string message) : base(message) {}
    }
    public sealed class ResultSetWrapper :
        IDisposable
    {
        public object EdResultSet;

        public ResultSetWrapper(string target)
        {
            EdResultSet = HeadWrapper.HeadLink.GetResultSet();
            ((dynamic)EdResultSet).Source = HeadWrapper.HeadLink.GetCriterion(target);
        }

        public void Dispose()
        {
            EdResultSet = null;
        }
    }


    public static class ED_ARS
    {
        /// <summary>
        /// smdo.docparent
        /// </summary>
        public const string AR_SMDO_SDP_EAPI = "smdo_docparent";
        /// <summary>
        /// smdo.docparent
        /// </summary>
        public static string AR_SMDO_SDP_GRAF { get; set; } = "smdoDocparent";

        /// <summary>
        /// Статус апелляции в ИПО (I70)
        /// </summary>
        public const string AR_SoStatusInMelvilia = "soappealstatusipo";

        /// <summary>
        /// Принятое решение по апелляции(I59)
        /// </summary>
        public const string AR_SoOperationKind = "sooperation";
        /// <summary>
        /// Статус апелляции в ИПО (I70)
        /// </summary>
        public const string AR_SoAppealStatusHistory = "soappealstatushistory";
    }
}
