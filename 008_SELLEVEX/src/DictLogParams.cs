/*
 * Holds a set of boolean switches that are passed around together. All of them start as false, and
 * the class has no logic of its own, so their meaning comes entirely from the code that reads
 * them.
 */
namespace SELLEVEX
{
    public class DictLogParams
    {
        public bool Log0
        {
            get;
            set;
        }

        public bool Log1
        {
            get;
            set;
        }

        public bool Log2
        {
            get;
            set;
        }

        public bool Log3
        {
            get;
            set;
        }

        public bool Log3_1
        {
            get;
            set;
        }

        public bool Log4
        {
            get;
            set;
        }

        public bool Log5
        {
            get;
            set;
        }

        public bool Log6
        {
            get;
            set;
        }

        public bool DeleteLog2SmdoCode
        {
            get;
            set;
        }

        public bool ChangeLog3CedName
        {
            get;
            set;
        }
    }
}
