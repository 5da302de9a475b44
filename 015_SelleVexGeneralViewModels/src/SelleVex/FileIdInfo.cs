/*
 * Plain holder for a file's names, attachment name and nullable data ids, with separate fields for
 * the PdfA variant.
 */
namespace SelleVex
{
    public class FileIdInfo
    {
        public string real_name { get; set; }
        public string NamePdfA { get; set; }
        public int? filedata_id { get; set; }
        public int? FileDataPdfAId { get; set; }
        public string ATTACH_NAME { get; set; }
    }
}
