using EApi;
using GarbeVio;
using EdModels;
using BraroRa;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;

namespace SylaVia
{
    public static partial class EosLogic
    {
        /// <summary>
        /// Добавить рубрики документа
        /// </summary>
        /// <param name="result"></param>
        /// <param name="sourceRc"></param>
        static void FillRubrics(ref EdRcOut result, dynamic sourceRc)
        {
            try
            {
                foreach (Rubric rubric in sourceRc.Rubric)
                {
                    try
                    {
                        var crubric = GetRubricWithHierarchy(rubric);
                        result._Rubrics.Add(crubric);
                    }
                    catch (Exception ex)
                    {
                        ExternalLogger.Write("Rubric: " + ex.Message, "FillRubrics");
                    }
                }
            }
            catch (Exception ex)
            {
                ExternalLogger.Write("Rubrics: " + ex.Message, "FillRubrics");
            }
        }
        /// <summary>
        /// Инстанцирует класс Rubric_CL на основании экземпляра Rubric из Р.К.
        /// Добавляет иерархию
        /// </summary>
        /// <param name="rubric"></param>
        /// <returns></returns>
        static Rubric_CL GetRubricWithHierarchy(dynamic rubric)
        {
            Rubric_CL result = new Rubric_CL();
            result.FillByEapiSource(rubric);
            result.ParentIsn = EdConvert.ToInt_N(rubric.Parent.Isn);
            return result;
        }
        /// <summary>
        /// ⭐Выгрузка электронного файла из указанной карточки Р.К. в указанную папку
        /// </summary>
        /// <param name="rcIsn"></param>
        /// <param name="fileIsn"></param>
        /// <param name="path"></param>
        /// <param name="noAccess">Флаг невозможности выгрузить файл - нет доступа</param>
        public static void UnloadFile(int rcIsn, int fileIsn, string path, out bool noAccess)
        {
            noAccess = false;
            dynamic rc = GetRc(rcIsn);
            foreach (Files file in rc.Files)
            {
                if (file.Isn == fileIsn)
                {
                    if (file.Contents is DBNull)
                    {
                        noAccess = true;
                        return;
                    }
                    file.Contents.Prepare(path);
                    return;
                }
            }
        }
        /// <summary>
        /// Выгрузка файла из РК
        /// нужна асинхронность для распаковки больших файлов
        /// </summary>
        /// <param name="rcIsn"></param>
        /// <param name="fileIsn"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        /// <exception cref="FileNotFoundException"></exception>
        internal static async Task<string> UnloadFileV2InternalAsync(int rcIsn, int fileIsn, string path)
        {
            var dir = System.IO.Path.Combine(path, Guid.NewGuid().ToString()); // создадим временную папку
            Directory.CreateDirectory(dir);

            dynamic rc = GetRc(rcIsn);
            foreach (Files file in rc.Files)
            {
                if (file.Isn == fileIsn)
                {
                    // преобразование может быть неудачным - повторим позже
                    for (var prep = 0; prep < 5; prep++)
                    {
                        if (file.Contents is DBNull)
                        {
                            throw new FileNotFoundException(string.Format("РК:{0} файл:{1} - нет доступа к файлу",
                                rcIsn, fileIsn));
                        }
                        file.Contents.Prepare(dir);
                        for (int exf = 0; exf < 5; exf++)
                        {
                            // получим список выгруженных файлов
                            var files = Directory.GetFiles(dir);
                            if (files.Any())
                            {
                                // таки выгрузился
                                return files.First();
                            }
                            await Task.Delay(100);
                        }
                    }
                    break;
                }
            }
            throw new FileNotFoundException(string.Format("Не удалось выгрузить из РК:{0} файл:{1}",
                rcIsn, fileIsn));
        }
    }
}
