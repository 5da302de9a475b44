/*
 * Loads the Alias.xml dictionary of person aliases into public static state. CheckAndReadAlias
 * acts only when the database setting asks for aliases to be sent. It warns the user and writes a
 * log entry if the file is missing; otherwise it deserializes the file into Aliases and stores the
 * file's change date in AliasFileDate. FillOrgsSet separately builds OrgsForSendAlias, a
 * case-insensitive set of organization names. Because all these fields are static, every caller
 * sees the values from the most recent load.
 */
using SelleVex.Dictionaries;
using SelleVex.Enumerates;
using SelleVex.Extensions;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.UI.MessageBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace SELLEVEX.Logic
{
    public static class AliasFileHelper
    {
        private static string ALIAS_FILE_NAME = "Alias.xml";
        public static string AliasFileDate = null;

        public static bool IsLoadedAliasRecords = false;
        public static bool ShouldSendAlias = false;

        public static HashSet<string> OrgsForSendAlias = new HashSet<string>();

        public static List<AliasModel> Aliases = new List<AliasModel>();

        public static void CheckAndReadAlias(string aliasFilePath)
        {
            // With any other setting nothing is read, and the static fields keep their current
            // values.
            var visibility = OpsInDb.Main.ShouldSendAlias == SendAliasType.Send;
            if (visibility)
            {
                if (!File.Exists(aliasFilePath))
                {
                    DialogFactory.ShowMessage("Файл “Alias.xml” не найден в папке Dictionarу." +
                        " Атрибут “Псевдоним ДЛ, кому направляется документ” " +
                        "(<writer: organization: organization_string:>) не будет передаваться в пакетах исходящих документов.",
                        MelviliaMsgBoxFlags.None);
                    UserSenderLogger.Instance.Write($"Файл Alias.xml не найден по пути: {aliasFilePath}. " +
                        "Атрибут “Псевдоним ДЛ, кому направляется документ” не будет передаваться в пакетах исходящих документов.",
                        nameof(CheckAndReadAlias));
                    // A missing file ends the check here, so neither the alias list nor the date
                    // is read.
                    return;
                }

                var success = ReadAliasFile(aliasFilePath);
                if (!success)
                {
                    DialogFactory.ShowMessage("Возникла ошибка при чтении данных из файла “Alias.xml”. " +
                        "Атрибут “Псевдоним ДЛ, кому направляется документ” (<writer: organization: organization_string:>) не будет передаваться в пакетах исходящих документов.",
                        MelviliaMsgBoxFlags.None);
                    UserSenderLogger.Instance.Write($"Возникла ошибка при чтении данных из файла “Alias.xml”. " +
                        "Атрибут “Псевдоним ДЛ, кому направляется документ” не будет передаваться в пакетах исходящих документов.",
                        nameof(CheckAndReadAlias));
                }
                

                // A failed read does not return, so the file date is still read whenever the file
                // exists.
                if(File.Exists(aliasFilePath))
                {
                    var dateSuccess = ReadAliasFileDate(aliasFilePath);
                    if (!dateSuccess)
                    {
                        DialogFactory.ShowMessage("Возникла ошибка при чтении даты файла “Alias.xml”. Дата в окне настроек отображаться не будет.",
                            MelviliaMsgBoxFlags.None);
                        UserSenderLogger.Instance.Write($"Возникла ошибка при чтении даты файла “Alias.xml”.", 
                            nameof(CheckAndReadAlias));
                    }
                }
            }
        }


        private static bool ReadAliasFile(string aliasFilePath)
        {
            try
            {
                // Expects a root Persons element that holds repeated Person elements with alias
                // and name attributes.
                var serializer = new XmlSerializer(typeof(Persons));

                using (var reader = new StreamReader(aliasFilePath))
                {
                    var aliasSet = (Persons)serializer.Deserialize(reader);
                    Aliases = aliasSet.PersonsList;
                    // The flag is set only after deserialization succeeds. Any exception returns
                    // false and leaves Aliases and the flag as they were.
                    IsLoadedAliasRecords = true;

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

        }

        private static bool ReadAliasFileDate(string aliasFilePath)
        {
            try
            {
                // Stores the string returned by FileExtensions.GetFileChangeDateAsString. If that
                // call throws, AliasFileDate keeps its previous value.
                AliasFileDate = FileExtensions.GetFileChangeDateAsString(aliasFilePath);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetAliasFilePath()
        {
            return Path.Combine(DictionaryHelper.GetDictionaryFolder(), ALIAS_FILE_NAME);
        }

        public static void FillOrgsSet(string orgsValue)
        {
            // Null, empty or whitespace input gives a new empty set rather than null.
            if (string.IsNullOrWhiteSpace(orgsValue))
            {
                OrgsForSendAlias = new HashSet<string>();
            }
            else
            {
                // Splits a comma-separated list, drops empty pieces, trims the rest, and ignores
                // case both for duplicates and for lookups. Example: "OrgA, orga,,OrgB" gives the
                // set {OrgA, OrgB}.
                OrgsForSendAlias = new HashSet<string>(orgsValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                     .Select(c => c.Trim()),
                                     StringComparer.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>
    /// Deserialization root for Alias.xml, in which each Person element becomes one AliasModel.
    /// </summary>
    public class Persons
    {
        [XmlElement("Person")]
        public List<AliasModel> PersonsList { get; set; }
    }

    public class AliasModel
    {
        [XmlAttribute("alias")]
        public string Alias { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
