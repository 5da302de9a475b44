namespace SylaVia
{
    /// <summary>
    /// Зарезервированяный номер
    /// </summary>
    public sealed class ReservedNum
    {
        /// <summary>
        /// ctor
        /// </summary>
        public ReservedNum(int? orderNum, string freeNum)
        {
            aOrderNum = orderNum;
            aFreeNum = freeNum;
        }

        /// <summary>
        /// номер по порядку
        /// </summary>
        public int? aOrderNum { get; }

        /// <summary>
        /// требуемый вид номера
        /// </summary>
        public string aFreeNum { get; }

        /// <summary>
        /// номер получен
        /// </summary>
        public bool ReserverFromDelo { get; internal set; }
    }
}
