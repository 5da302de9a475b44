/*
 * Builds the outgoing expansion block for the named recipient: a control set, and a variable set
 * with one element of six string attributes. Each call to FillForSobr replaces both parts, so
 * earlier contents are discarded. Lower-case property names serve directly as the serialized keys
 * under Newtonsoft's default naming.
 */
namespace SelleVex.FormatSmdo
{
    using Newtonsoft.Json;

    // ДЛЯ СОБРА

    public sealed class OutControlSetForSobr
    {
        public OutControlSetForSobr() { }

        public OutControlSetForSobr(string supplement, string version, string date)
        {
            this.supplement = supplement;
            this.version = version;
            this.date = date;
        }

        public string supplement { get; set; }
        public string version { get; set; }
        public string date { get; set; }
    }

    public sealed class OutExpansionForSobr
    {
        public OutControlSetForSobr controlset { get; set; }
        public OutVarsetForSobr varset { get; set; }

        /// <summary>
        /// Заполняет расширенную переменную для Собра
        /// </summary>
        public void FillForSobr(string attribute01, string attribute03, string attribute04, string attribute05, string attribute06)
        {
            // The control set uses fixed strings and takes nothing from the arguments.
            controlset = new OutControlSetForSobr("4", "Версия 1.1", "2026-02-05");

            // attribute02 is always null. The five arguments map by number onto the other
            // attributes, so callers must pass them in the order attribute01, 03, 04, 05, 06.
            varset = new OutVarsetForSobr()
            {
                element01 = new OutElement01ForSobr()
                {
                    attribute01 = attribute01,
                    attribute02 = null, //почтовый идентефикатор
                    attribute03 = attribute03,//номер извещения
                    attribute04 = attribute04,//дата вручения
                    attribute05 = attribute05,//результат вручения
                    attribute06 = attribute06//причина вручения
                }
            };
        }
    }

    public sealed class OutVarsetForSobr
    {

        public OutVarsetForSobr() { }

        public OutElement01ForSobr element01 { get; set; }
    }

    public sealed class OutElement01ForSobr
    {
        public string attribute01 { get; set; }
        public string attribute02 { get; set; }
        public string attribute03 { get; set; }
        public string attribute04 { get; set; }
        public string attribute05 { get; set; }
        public string attribute06 { get; set; }
    }
}
