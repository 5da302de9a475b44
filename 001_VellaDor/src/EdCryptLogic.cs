/*
 * Checks an issuer string by passing it to the ContainsIgnoreCase extension together with a fixed
 * GosSUOK certification center name.
 */
using GarbeVio;

namespace VellaDor
{
    public static class EdCryptLogic
    {
        /// <summary>
        /// Проверить Издателя
        /// </summary>
        public static bool IsIssuerGosSUOK(string issuer)
        {
            return issuer.ContainsIgnoreCase("Республиканский удостоверяющий центр ГосСУОК");
        }
    }
}
