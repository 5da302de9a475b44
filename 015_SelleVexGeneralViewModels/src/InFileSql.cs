/*
 * Plain row holder for an incoming attachment, with its signature, block count and PDF/A
 * conversion fields; In_File_ViewModel's longer constructor takes matching values.
 */
using System;
using SelleVex.Enumerates;

namespace SelleVex.GeneralViewModels
{
    public class InFileSql
    {
        public string AttachmentId { get; set; } 
        public int BlocksCount { get; set; } 
        public int InMessage_Id { get; set; } 
        public int Id { get; set; } 
        public string REAL_NAME { get; set; } 
        public string ATTACH_NAME { get; set; } 
        public Int64 Size { get; set; } 
        public int CountEDS { get; set; } 
        public string EDS_CERTINFO { get; set; } 
        public bool ServiceTag { get; set; } 
        public byte FOLDER_NUM { get; set; }

        public ConversionResult Conversion { get; set; }

        public string NamePdfA { get; set; }

        public string ErrorPdfA { get; set; }
    }
}
