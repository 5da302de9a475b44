/*
 * Captures facts about a file awaiting registration, converting loosely typed inputs once in the
 * constructor into read-only properties; only Sigs can be replaced later, and it starts as an
 * empty array.
 */
using System;
using System.IO;
using GarbeVio;

namespace SylaVia
{
    /// <summary>实例类：待登记的文件基本信息(全部来自入参）</summary>
    public sealed class RcFileInfo
    {
        /// <summary>构造器</summary>
        internal RcFileInfo (object isn, object descript, object insDate, string ext, long size, bool isContentUnavailable) {

            // A null isn becomes 0 through Convert.ToInt32.
            this.Isn = Convert.ToInt32(isn);

            var descrip = Convert.ToString(descript);
            try {
                // Invalid file name characters are replaced with an asterisk first, then only the
                // last extension is dropped, so "plan.v2.docx" gives "plan.v2".
                this.Descript = Path.GetFileNameWithoutExtension(descrip.ReplaceInvalidFileNameChars("*"));
            } catch {
                // The fallback cuts at the last dot, keeping everything before it.
                this.Descript = descrip.Substring(0, descrip.LastIndexOf('.'));
            }

            this.DescriptFull = descrip;
            this.InsDate = Convert.ToDateTime(insDate);
            // A null extension stays null; otherwise ".PDF" is stored as ".pdf".
            this.Ext = ext?.ToLower();
            this.Size = size;
            this.Sigs = new RkFileSign[0];

            // For Isn 12 and "plan.pdf" the caption is "12: plan.pdf".
            this.CaptionForListBox1 = $"{this.Isn}: {this.DescriptFull}";

            this.IsContentUnavailable = isContentUnavailable;
        }


        /// <summary>主码</summary>
        public int Isn { get; }

        /// <summary>文档标题：无扩展名名</summary>
        public string Descript { get; }

        /// <summary>文档标题：全名</summary>
        public string DescriptFull { get; }

        /// <summary>文档日期</summary>
        public System.DateTime InsDate { get; }

        /// <summary>文档类：扩展名，小写（文档类型）</summary>
        public string Ext { get; }

        /// <summary>文档大小：字节</summary>
        public long Size { get; }
        /// <summary>文档签名数据集</summary>
        public RkFileSign[] Sigs { get; set; }



        /// <summary>listBox项目的显示名称</summary>
        public string CaptionForListBox1 { get; }

        /// <summary>返回文档内容是否不可读取（待登记时）</summary>
        public bool IsContentUnavailable { get; }


    }
}
