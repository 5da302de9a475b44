using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelleVex.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SelleVex.Parameters
{
    /// <summary>
    /// Сериализатор настроек.
    /// </summary>
    /// <remarks>
    /// https://github.com/JamesNK/Newtonsoft.Json
    /// 
    /// https://www.newtonsoft.com/json
    /// </remarks>
    public static class MyJsonConverter
    {
        /// <summary>
        /// Извлечь данные из файла. Используется относительный путь:<para/><b>%USERROAMINGPROFILE%\MELVILIA_GSP_2.9</b>
        /// </summary>
        /// <typeparam name="T">Тип возвращаемого объекта</typeparam>
        /// <param name="fileKind">Тип открываемого файла из верхнего каталога</param>
        /// <returns></returns>
        public static T FromFile<T>(JsonFileKind fileKind)
            where T : class
        {
            T instance = null;
            var appFolder = DirectoryExtensions.GetAppLocalFolder();
            if (!Directory.Exists(appFolder))
            {
                Directory.CreateDirectory(appFolder);
                return instance;
            }
            var path = Path.Combine(appFolder, GarbeVio.Exts_General.GetDescription(fileKind));
            if (File.Exists(path))
            {
                var txt = File.ReadAllText(path);
                instance = JsonConvert.DeserializeObject<T>(txt);
            }
            return instance;
        }


        /// <summary>
        /// Извлечь данные из файла.
        /// </summary>
        /// <typeparam name="T">Тип возвращаемого объекта.</typeparam>
        /// <param name="pathToFile">Путь к файлу.</param>
        /// <returns></returns>
        public static T FromFile<T>(string pathToFile)
            where T : class
        {
            T instance = null;
            if (File.Exists(pathToFile))
            {
                var txt = File.ReadAllText(pathToFile);
                instance = JsonConvert.DeserializeObject<T>(txt);
            }
            return instance;
        }

        /// <summary>
        /// Сохранить данные в файл. Используется относительный путь : <para/><b>%USERROAMINGPROFILE%\MELVILIA_GSP_2.9</b>
        /// </summary>
        /// <typeparam name="T">Тип объекта.</typeparam>
        /// <param name="fileKind">Имя файла, куда будет осуществлена запись.</param>
        /// <param name="instance">Экземпляр объекта для сохранения</param>
        public static void ToFile<T>(JsonFileKind fileKind, T instance)
            where T : class
        {
            var appFolder = DirectoryExtensions.GetAppLocalFolder();
            if (!Directory.Exists(appFolder))
                Directory.CreateDirectory(appFolder);
            var path = System.IO.Path.Combine(appFolder, GarbeVio.Exts_General.GetDescription(fileKind));

            ToFile(path, instance);
        }


        /// <summary>
        /// Сохранить данные в файл.
        /// </summary>
        /// <typeparam name="T">Тип объекта.</typeparam>
        /// <param name="path">Путь, куда будет сохранен файл.</param>
        /// <param name="instance">Экземпляр объекта.</param>
        /// <param name="sorted">Сортировать.</param>
        /// <param name="formatting">Форматирование выходного текста.</param>
        public static void ToFile<T>(string path, T instance, bool sorted = false, Formatting formatting = Formatting.Indented)
            where T : class
        {
            string content;
            if (sorted)
            {
                var resolver = new JsonSerializerSettings
                {
                    ContractResolver = new OrderedContractResolver()
                };
                content = JsonConvert.SerializeObject(instance, formatting, resolver);
            }
            else
            {
                content = JsonConvert.SerializeObject(instance, formatting);
            }

            File.WriteAllText(path, content);
        }

        public static void ToFile<T>(string path, List<T> instance, bool sorted = false, Formatting formatting = Formatting.Indented)
            where T : class
        {
            string content;
            if (sorted)
            {
                var resolver = new JsonSerializerSettings
                {
                    ContractResolver = new OrderedContractResolver()
                };
                content = JsonConvert.SerializeObject(instance, formatting, resolver);
            }
            else
            {
                content = JsonConvert.SerializeObject(instance, formatting);
            }

            File.WriteAllText(path, content);
        }

    }

    internal sealed class OrderedContractResolver : DefaultContractResolver
    {
        protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization).OrderBy(x => x.PropertyName).ToList();
        }
    }



}
