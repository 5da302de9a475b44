/*
 * Turns nine fixed English folder names into FolderKind integer values or into Russian labels.
 * Both methods accept the same nine names and throw a plain Exception for any other, including
 * null, which matches no case. A name added to one switch has to be added to the other to be
 * usable both ways.
 */
using System;

namespace SylaVia
{

    public static class GrafFolderKindLogic
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "OnExec" gives (int)FolderKind.OnExec but
        /// "onexec" throws. "UnderConsideration" maps to the member spelled UnderConcideration.
        /// </summary>
        public static int GetByName( string name ) {
            switch( name ) {
                case "Enrolled"             : return (int)FolderKind.Enrolled;
                case "OnExec"               : return (int)FolderKind.OnExec;
                case "OnControl"            : return (int)FolderKind.OnControl;
                case "AtManagement"         : return (int)FolderKind.AtManagement;
                case "UnderConsideration"   : return (int)FolderKind.UnderConcideration;
                case "ToDelo"               : return (int)FolderKind.ToDelo;
                case "ProjectManagement"    : return (int)FolderKind.ProjectManagement;
                case "OnEndorse"            : return (int)FolderKind.OnEndorse;
                case "OnSign"               : return (int)FolderKind.OnSign;
                default: throw new Exception( name+" not processed" );
            }
        }

        /// <summary>
        /// Gives a fixed label, for example "ToDelo" gives "В дело". An unknown name throws instead
        /// of being returned unchanged.
        /// </summary>
        public static String EngToRus( String name ) {
            switch( name ) {
                case "Enrolled"             : return "Поступившие";
                case "OnExec"               : return "На исполнении";
                case "OnControl"            : return "На контроле";
                case "AtManagement"         : return "У руководства";
                case "UnderConsideration"   : return "На рассмотрение";
                case "ToDelo"               : return "В дело";
                case "ProjectManagement"    : return "Управление проектами";
                case "OnEndorse"            : return "На визировании";
                case "OnSign"               : return "На подписании";
                default: throw new Exception( name+" not processed" );
            }
        }
    }
}
