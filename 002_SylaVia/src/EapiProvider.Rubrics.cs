using System;
using System.Threading.Tasks;
using static SylaVia.EosLogic;

namespace SylaVia
{



    /// <summary>
    /// Провайдер документов-рубрик, полученных из ЕАПИ.
    /// </summary>
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider
    {

        /// <summary>
        /// Возвращает массив рубрик по ключу процесса обработки документа.
        /// </summary>
        /// <param name="rcIsn">Ключ процесса обработки документа.</param>
        public async Task<Rubric_CL[]> GetRubricsAsync(int rcIsn)
        {
            await Task.Delay(10);

            dynamic rc = GetRc(rcIsn);
            if (rc == null)
                return null;
            int cnt = Convert.ToInt32(rc.RubricCnt);
            Rubric_CL[] arr = new Rubric_CL[cnt];
            for (int i = 0; i < cnt; i++)
            {
                dynamic rbr = rc.Rubric[i];
                Rubric_CL rbr2 = new Rubric_CL();
                rbr2.FillByEapiSource(rbr);
                arr[i]=rbr2;
            }
            return arr;
        }
    }
}
