/*
 * Holds string constants for a workstation display name, a router name and a dispatcher id.
 */
namespace SelleVex.Controller
{
    public sealed class CONSTS
    {
        public const string ARM_SMDO_NAME = "АРМ СМДО";

        public const string CONST_ROUTER_NAME = "ROUTER";

        public const string CONST_DISPATCHER_ID = "SMDO_DISPATCHER";
    }
}
