using GarbeVio;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.Loggers;
using SelleVex.Parameters;
using System.Data.Entity;
using System.Runtime.CompilerServices;

namespace SelleVex.MelviliaDatabase
{
    /// <summary>
    /// Класс обеспечивает взаимодействие с БД ИПО в рамках бизнес-логики
    /// </summary>
    public static class OpsInDb
    {
        private static OpsInDbSet _Main = null;
        /// <summary>
        /// Принятые пакеты ИПО
        /// </summary>
        public static OpsInDbSet Main
        {
            get
            {
                if (_Main == null)
                {
                    _Main = new OpsInDbSet();
                }
                return _Main;
            }
        }
    }    
}
