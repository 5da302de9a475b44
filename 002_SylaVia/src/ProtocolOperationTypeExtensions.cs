/*
 * Maps three ProtocolOperationType values to short code strings. The dictionary is filled once, in
 * the static constructor.
 */
using System;
using System.Collections.Generic;

namespace SylaVia
{

    public static class ProtocolOperationTypeExtensions
    {
        private static readonly Dictionary<ProtocolOperationType, String> _operationTypes;

        /// <summary>
        /// Only these three entries exist, so GetOperationType throws KeyNotFoundException for any
        /// other enum value. For example, ChangeContactPost gives "COD" and ChangeOrganizName gives
        /// "BAS".
        /// </summary>
        static ProtocolOperationTypeExtensions() {
            _operationTypes = new Dictionary<ProtocolOperationType, string>(3);
            _operationTypes.Add( ProtocolOperationType.ChangeOrganizName, "BAS" );
            _operationTypes.Add( ProtocolOperationType.ChangeContactName, "COF" );
            _operationTypes.Add( ProtocolOperationType.ChangeContactPost, "COD" );
        }

        /// <summary>
        /// Преобразует <seealso cref="ProtocolOperationType"/> в значение поля ACTIONS.CODE
        /// </summary>
        public static string GetOperationType( this ProtocolOperationType source ) => _operationTypes[ source ];
    }
}
