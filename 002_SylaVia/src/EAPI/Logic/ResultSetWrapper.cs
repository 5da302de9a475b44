/*
 * Gets a late-bound result set from HeadWrapper.HeadLink and points its Source at the criterion
 * for a target string; Dispose only drops the reference.
 */
using System;
using Microsoft.CSharp.RuntimeBinder;
using Ed.Sdu;
using SylaVia;
using Ed.KeyClass;
using EdPanels;
using SylaVia.Properties;
using System.Windows.Controls;

namespace SylaVia.EAPI.Logic
{
    public sealed class ResultSetWrapper : IDisposable
    {
        /// <summary>
        /// Declared dynamic, so members such as Source are bound only at run time.
        /// </summary>
        public dynamic EdResultSet;

        public ResultSetWrapper(string target)
        {
            EdResultSet = HeadWrapper.HeadLink.GetResultSet();
            EdResultSet.Source = HeadWrapper.HeadLink.GetCriterion(target);
        }

        #region

        public void Dispose()
        {
            EdResultSet = null;
        }

        #endregion
    }
}
