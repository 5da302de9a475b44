/*
 * Carries the choices returned from a registration dialog: the selected card file's ISN, code and
 * title, appendix and forwarding flags, the document group, and the departments that handle it
 * next.
 */
using System.Linq;
using System.Linq.Expressions;

using System.Windows.Controls;




namespace SylaVia
{
    public sealed class RegDialogResult
    {
        /// <summary>获得选中的卡文件ISN</summary>
        public int SelectedCardIsn { get; set; }

        /// <summary>获得选中的卡文件档号</summary>
        public string SelectedCardDue { get; set; }

        /// <summary>获得选中的卡文件题名</summary>
        public string SelectedCardName { get; set; }


        /// <summary>卡文件是否带出附录</summary>
        public bool SetEdDoc { get; set; }

        public EdDocGroupModel DocGroup { get; set; }



        /// <summary>
        /// Backing field for Whos, so that each assignment can rebuild the code and ISN arrays.
        /// </summary>
        private Department_CL[] _Whos;
        /// <summary>注销完成后获取的后续处理单位列表</summary>
        public Department_CL[] Whos {
            get => this._Whos;
            set {
                this._Whos = value;
                // An empty department list resets both derived arrays to empty ones.
                if (false == this._Whos.Any()) {
                    this.WhosDues = new string[0];
                    this.WhosIsns = new int[0];
                } else {
                    // Both arrays follow Whos order, so with two departments WhosDues[1] and
                    // WhosIsns[1] describe the same second department; setting either array
                    // directly leaves Whos unchanged.
                    this.WhosDues = this.Whos.Select(x => x.DCode).ToArray();
                    this.WhosIsns = this.Whos.Select(x => x.Isn).ToArray();
                }
            }
        }


        /// <summary>获取后续处理单位数组：档号</summary>
        public string[] WhosDues { get; set; }

        /// <summary>获取后续处理单位数组：ISN</summary>
        public int[] WhosIsns {get;set;}





        /// <summary>转发后归档（默认false）：转发后，另由该单位登记过一次户分卷号，并归档为本卷</summary>
        public bool AllowForward { get; set; }


    }
}
