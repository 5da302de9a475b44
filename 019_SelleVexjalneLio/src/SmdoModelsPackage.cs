/*
 * Holds parameter objects for package queries. FindFibsParams groups search, cleanup and receive
 * settings, with several dates defaulting to today. GetPackagesParameters is a paging request body
 * serialized to JSON with null members omitted, and its date is turned into text by ToDateExec.
 */
using System;
using Newtonsoft.Json;
using SelleVex.Extensions;

namespace SelleVex.jalneLio
{
    public sealed class FindFibsParams
    {
        /// <summary>
        /// Конструктор: по параметрам 
        /// </summary>
        public FindFibsParams(
            DateTime beginDate, string packageId, string extRegNum, DateTime? extRegDat)
        {
            FibBeginDate = beginDate;
            FibPackageId = packageId;
            FibExtRegNum = extRegNum;
            FibExtRegDat = extRegDat;
        }

        public FindFibsParams()
        {
        }

        /// <summary>
        /// DateTime.Today is evaluated when the object is created, so these defaults reflect the
        /// creation day, not the day of use.
        /// </summary>
        public DateTime FibBeginDate { get; set; } = DateTime.Today;
        public string FibPackageId { get; set; }
        public string FibExtRegNum { get; set; }
        public DateTime? FibExtRegDat { get; set; }
        /// <summary>
        /// This property has no initializer, so it stays at DateTime.MinValue unless it is
        /// assigned.
        /// </summary>
        public DateTime ClearOldData_BeginDate { get; set; }
        public int DelMode { get; set; }
        public string PocPackageId { get; set; }
        public string PocExtRegNum { get; set; }
        public DateTime? PocExtRegDat { get; set; }
        public DateTime? PocBeginDate { get; set; } = DateTime.Today;

        public bool RemOnlyNew { get; set; } = true;
        public DateTime? RemDateBegin { get; set; } = DateTime.Today;
        public bool RemUseDateBegin { get; set; }
    }

    #region jalneLio Exchnqnge DTO: Входящие пакеты
    /// <summary>
    /// Параметры запроса получения пакетов
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public sealed class GetPackagesParameters : BaseParameters
    {
        public GetPackagesParameters(int page, int size, bool onlyNew, DateTime? dateExec)
        {
            Page = page;
            Size = size;
            OnlyNew = onlyNew;
            // Because of ItemNullValueHandling.Ignore, a null DateExec leaves the dateExec key out
            // of the JSON entirely.
            DateExec = dateExec.ToDateExec();
        }

        [JsonProperty("page")] public int Page { get; set; }
        [JsonProperty("size")] public int Size { get; set; }
        [JsonProperty("onlyNew")] public bool OnlyNew { get; set; }

        [JsonProperty("dateExec")] public string DateExec { get; set; }
    }
    #endregion jalneLio Exchnqnge DTO: Входящие пакеты
}
