using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using VellaDor;
using GarbeVio;
using EdModels;
using Newtonsoft.Json;

namespace SylaVia
{
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider
    {
        public async Task<Department_CL[]> GetDepartmentChildsAsync(int isn)
        {
            var result = new List<Department_CL>();
            var after = -1;
            while (true){

                var query =
                    @"{departmentsPg(after:""" + after.ToString() +
                @""",first: " + 500.ToString() +
                    @",filter:{and:[{parentNode:{matches:{isnNode:{equal:{value:" +
                    isn + @"}}}}}{deleted: {equal: {value: 0}}}]}){items {parentNode{due}isnNode isNode cardFlag isnHighNode due classifName weight}}}";
                dynamic objDino = await ExecuteDynamicAsync(query);
                after += 500;
                if (objDino.data.departmentsPg.items.Count == 0) break;

                foreach (var item in objDino.data.departmentsPg.items)
                {
                    int iisn = Convert.ToInt32(item.isnNode);
                    int? iisnhigh = EdConvert.ToInt_N(item.isnHighNode);
                    bool due = Convert.ToBoolean(item.isNode);
                    string ddue = CustomConverter.ToString(item.due);
                    string ddue1 = CustomConverter.ToString(item.classifName);

                    string flagCardDep = CustomConverter.ToString(item.cardFlag);
                    int weightCardDep = Convert.ToInt32(item.weight);
                    result.Add(new Department_CL(iisn, ddue, iisnhigh, due, flagCardDep, ddue1, weightCardDep));
                }
            }
            return result.ToArray();
        }
    }
}
