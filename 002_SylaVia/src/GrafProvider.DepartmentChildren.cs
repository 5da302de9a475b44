/*
 * Collects the non-deleted direct children of the department with the given isnNode. It pages
 * through departmentsPg 500 items at a time and maps each item to a Department_CL, preserving the
 * order of the pages.
 */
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
            // The after cursor starts at -1 and grows by 500 on each pass, so it is sent as "-1",
            // "499", "999" and so on. The loop ends at the first empty page, so one more request
            // is always made after the last non-empty page. An error from ExecuteDynamicAsync
            // propagates to the caller.
            var after = -1;
            while (true){

                var query =
                    @"{departmentsPg(after:""" + after.ToString() +
                @""",first: " + 500.ToString() +
                    @",filter:{and:[{parentNode:{matches:{isnNode:{equal:{value:" +
                    isn + @"}}}}}{deleted: {equal: {value: 0}}}]}){items {parentNode{due}isnNode isNode cardFlag isnHighNode due classifName weight}}}";
                dynamic response = await ExecuteDynamicAsync(query);
                after += 500;
                if (response.data.departmentsPg.items.Count == 0) break;

                foreach (var item in response.data.departmentsPg.items)
                {
                    int iisn = Convert.ToInt32(item.isnNode);
                    int? iisnhigh = EdConvert.ToInt_N(item.isnHighNode);
                    bool isNode = Convert.ToBoolean(item.isNode);
                    string due = CustomConverter.ToString(item.due);
                    string name = CustomConverter.ToString(item.classifName);

                    string flagCardDep = CustomConverter.ToString(item.cardFlag);
                    int weightCardDep = Convert.ToInt32(item.weight);
                    result.Add(new Department_CL(iisn, due, iisnhigh, isNode, flagCardDep, name, weightCardDep));
                }
            }
            return result.ToArray();
        }
    }
}
