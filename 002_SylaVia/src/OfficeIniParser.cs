/*
 * Finds an Office.ini file and reads selected key=value lines from it into a ParsedOfficeIni. The
 * file is either at a path the caller gives or at a path built from values under
 * HKLM\SOFTWARE\EOS\Delo. Unknown keys are ignored. A key that appears more than once keeps the
 * value from its last line.
 */
using System.Text;
using GarbeVio;
using Microsoft.Win32;
using System.IO;
using System;

namespace SylaVia
{

    public static class OfficeIniParser
    {
        /// <summary>
        /// Вытаскивает данные из файла Office.ini
        /// Бросает исключение, если выборка не удалась
        /// </summary>
        public static ParsedOfficeIni Parse(String customPath = null) {
            String path;

            // A null or empty customPath falls back to the registry. A non-empty path to a missing
            // file throws instead of falling back.
            if( !String.IsNullOrEmpty( customPath ) ) {
                if( File.Exists( customPath ) )
                    path = customPath;
                else
                    throw new FileNotFoundException("Не удалось найти Office.ini");
            }
            else
                path = FindByRegistry();

            var parsed = new ParsedOfficeIni( path );
            foreach( String line in File.ReadAllLines( path, Encoding.Default ) ) {

                // Keys are matched as case-insensitive prefixes, so a line starting "ServerNameX="
                // also counts. Split('=')[1] keeps only the text between the first and second '=',
                // including any spaces. A matching line with no '=' throws
                // IndexOutOfRangeException.
                if( line.StartsWithIgnoreCase( "ServerName" ) ) {
                    var t = line.Split( '=' );
                    parsed.ServerName = t[ 1 ];
                }
                else if( line.StartsWithIgnoreCase( "Owner" ) ) {
                    var t = line.Split( '=' );
                    parsed.Owner = t[ 1 ];
                }
                else if( line.StartsWithIgnoreCase( "DBMSType" ) ) {
                    // Convert.ToInt32 throws on text that is not a number. The number is then cast
                    // to DatabaseKind without checking that it is a defined member.
                    int type = Convert.ToInt32( line.Split( '=' )[ 1 ] );
                    parsed.DBMSType = (DatabaseKind)type;
                }
                else if( line.StartsWithIgnoreCase( "LoggingType" ) ) {
                    var v = line.Split( '=' )[ 1 ];
                    // Only "v8Hex", in any case, gives Classic. Every other value, including an
                    // empty one, gives Domain.
                    parsed.LoginType = v.EqualsIgnoreCase( "v8Hex" ) ? LoginKind.Classic : LoginKind.Domain;
                }
                else if( line.StartsWithIgnoreCase( "LogId" ) ) {
                    var t = line.Split( '=' );
                    // Only whether a value is present is recorded, not the value itself. "LogId="
                    // gives false and "LogId=x" gives true.
                    parsed.PredefinedUser = !String.IsNullOrEmpty( t[ 1 ] );
                }
                else if( line.StartsWithIgnoreCase( "LogPassword" ) ) {
                    var t = line.Split( '=' );
                    parsed.PredefinedPass = !String.IsNullOrEmpty( t[ 1 ] );
                }
            }

            return parsed;
        }

        /// <summary>
        /// The key is opened only to check that it exists. The two values are then read with
        /// Registry.GetValue. If either value is missing, Path.Combine receives null and throws
        /// ArgumentNullException instead of the message below.
        /// </summary>
        private static String FindByRegistry() {
            using( var key = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\EOS\Delo" ) )
            if( key!=null ){
                string folder = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\EOS\\Delo", "INI File Path", null);
                string name   = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\EOS\\Delo", "INI File", null);

                var fullName = Path.Combine( folder, name );
                if( File.Exists( fullName ) )
                    return fullName;
            }

            // Reached when the key is missing or the combined path names no existing file.
            throw new Exception( "Не удалось найти Office.ini" );
        }
    }
}
