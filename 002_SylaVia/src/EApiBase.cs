
/*
 * Abstract base that gives derived types an integer Isn, set from a dynamic value.
 */
namespace SylaVia
{
    public abstract class EApiBase
    {
        protected EApiBase() { }
        protected EApiBase(dynamic isn)
        {
            Isn = isn; // Сгенерируется RuntimeBinderException, если не число.
        }

        public int Isn { get; protected set; }
    }
}
