/*
 * Pairs an addressee error kind with a flag saying whether that error restricts sending. Because
 * it is a struct, each copy carries its own values.
 */
using SelleVex.Parameters;

namespace SelleVex.GeneralViewModels
{
    public struct AddresseeError
    {
        public AddresseeErrorKind ErrorKind;

        public bool RestrictSend;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public AddresseeError(AddresseeErrorKind errorKind, bool restrictSend)
        {
            ErrorKind = errorKind;
            RestrictSend = restrictSend;
        }
    }
}
