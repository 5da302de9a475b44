/*
 * Fetches the rubrics linked to one registration card by sending a query string through
 * ExecuteDynamicAsync, then maps each returned entry into a Rubric_CL, keeping the response order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EdModels;
using Newtonsoft.Json.Linq;
using DravoLio;
using BraroRa;

namespace SylaVia
{
        public sealed partial class GrafProvider : BaseProvider, IDeloProvider
        {
         
        public async Task<Rubric_CL[]> GetRubricsAsync(int rcIsn)
        {
            // The doubled braces inside the interpolated segment produce literal braces in the
            // query, and parentNode is requested only one level deep, so no grandparent data is
            // read.
            var json = await ExecuteDynamicAsync(
                "{" +
                    $"getDocRc(isnDoc:{rcIsn}){{" +
                        "refRubrics{rubricCl{" +
                            "rubricCode " +
                            "classifName " +
                            "isnNode " +
                            "isNode " +
                            "parentNode{" +
                                "rubricCode " +
                                "classifName " +
                                "isNode " +
                                "isnNode}}}}}");

            // The result array is sized from the response count, so an empty refRubrics list
            // yields an empty array rather than null.
            int result = Convert.ToInt32(json.data.getDocRc.refRubrics.Count);
            Rubric_CL[] rbs = new Rubric_CL[result];
            for (int i = 0; i < result; i++)
            {
                var data = json.data.getDocRc.refRubrics[i];
                var rubric = new Rubric_CL((int)data.rubricCl.isnNode)
                {
                    Index  = (string)data.rubricCl.rubricCode,
                    Name   = (string)data.rubricCl.classifName,
                    IsNode = !Convert.ToBoolean(data.rubricCl.isNode)
                };
                // Entries with no parent node leave ParentIsn and ParentName unassigned here.
                if (data.rubricCl.parentNode != null)
                {
                    rubric.ParentIsn = (int)data.rubricCl.parentNode.isnNode;
                    rubric.ParentName = (string)data.rubricCl.parentNode.classifName;
                }
                rbs[i] = rubric;
            }
            return rbs;
            }
        }
}
