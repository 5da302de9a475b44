/*
 * Bindable attachment record with the size kept as text, antivirus and signature fields, and a
 * list of signatures; GetSizeInKB converts the size on demand.
 */
namespace SelleVex.FormatSmdo
{
    using System.Collections.Generic;
    using SelleVex.GeneralViewModels;

    public sealed class Attachment30 : BaseBindableViewModel
    {
        public string Id { get; set; }
        public string Size { get; set; }
        public string Name { get; set; }
        public string Antivirus { get; set; }
        public string AntivirusStmp { get; set; }
        public string Eds { get; set; }
        public string EdsStmp { get; set; }
        public List<Sign30> Sign { get; set; }

        /// <summary>
        /// Whole kilobytes by truncating division: "1536" gives 1 and "1023" gives 0, while null or
        /// non-numeric text gives 0.
        /// </summary>
        public long GetSizeInKB()
        {
            long sizeLong;
            if (long.TryParse(Size, out sizeLong)) return sizeLong / 1024;
            return 0;
        }
    }
}
