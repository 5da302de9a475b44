using CoreHost = EdCore9.Host;
using EdCore9.GraphQL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SylaVia
{
    public static class DocGroupDefaultValuesLogic
    {
        public static async Task<IEnumerable<EdModels.DocGroupDefaultValue>> GetDefaultValuesAsync(int isn)

        {
            var rslakr = await CoreHost.ExecuteAsync(new QueryContainer(
                  $"{{docgroupClsPg(filter:{{isnNode:{{equal:{{value:{isn}}}}}}}){{items{{due}}}}}}"
                  ));

            string parentDue=null;
            //ищем родительскую группу с настройками
            foreach (var item in rslakr.Obj.data.docgroupClsPg.items)
            {
                parentDue = (string)item.due;
                break;
            }
            
            
                if (string.IsNullOrEmpty(parentDue))
                {
                    throw new System.Exception($"Группа документов с isn \"{isn}\" не найдена.");
                }
                return await GetDefaultValuesAsync(parentDue);
           
        }


        public static async Task<IEnumerable<EdModels.DocGroupDefaultValue>> GetDefaultValuesAsync(string due)

        {
            var ret = new List<EdModels.DocGroupDefaultValue>();
            var rslakr = await CoreHost.ExecuteAsync(new QueryContainer(
                  $"{{getDocgroupCl(due:{JsonConvert.ToString(due ?? "")}){{docDefaultValues{{defaultId,value}}}}}}"
                  ));

            if (rslakr.Obj.data.getDocgroupCl !=null)
            {

               
                foreach (var item in rslakr.Obj.data.getDocgroupCl.docDefaultValues)
                {

                    ret.Add(new EdModels.DocGroupDefaultValue(item.defaultId, item.value));
                }

            }
            return ret;
        }
    }
}
