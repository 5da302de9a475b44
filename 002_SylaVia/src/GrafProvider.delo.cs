/*
 * Loads every department into memory page by page, then walks up the parent chain from the given
 * department to find the nearest ancestor that owns a card index. Each page's dynamic items become
 * Department_CL objects collected in one list, which the upward walk then searches by ISN. The
 * walk returns that ancestor's DCODE, or "0." when the start department is absent or the chain
 * ends at a null or zero parent. A parent ISN missing from the list raises an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SylaVia {
    public sealed partial class GrafProvider : BaseProvider, IDeloProvider {
        /// <summary>
        /// Находит и возвращает DCODE первого подразделения-родителя
        /// с признаком CARD_FLAG = 1 для указанного подразделения по его ISN
        /// </summary>
        /// <param name="depIsn">ISN подразделения, для которого ищется родитель</param>
        /// <returns>DCODE найденного родителя или "0." для центрального картотеки</returns>
        public async Task<string> GetKartDepByChildDep(int depIsn) {
            // значение по-умолчанию
            string centralCartDue = "0.";

            var allDeps = new List<Department_CL>();

            int after = -1;
            string query;
            dynamic data;
            while (true) {
                // The cursor starts at -1 and grows by 500, so requests use after -1, 499, 999 and
                // so on.
                query = "{departmentsPg(after:\"" + after + "\",first: " + 500 + "){items{isNode isnNode isnHighNode cardFlag classifName due weight}}}";
                data = await ExecuteDynamicAsync(query);
                after += 500;
                // Paging stops only when a page comes back empty, so the final request always
                // returns no items.
                if (data.data.departmentsPg.items.Count == 0) {
                    break;
                }
                foreach (var dynDep in data.data.departmentsPg.items) {
                    int isn = Convert.ToInt32(dynDep.isnNode);
                    bool isNode = Convert.ToBoolean(dynDep.isNode);
                    // A null or non-numeric isnHighNode gives a null parent, which later ends the
                    // walk with the default "0.".
                    var parIsn = int.TryParse((string)dynDep.isnHighNode, out int parIsnTemp) ? (int?)parIsnTemp : null;
                    var kartFlag = (string)dynDep.cardFlag;
                    var name = (string)dynDep.classifName;
                    var dcode = (string)dynDep.due;
                    int weight = Convert.ToInt32(dynDep.weight);

                    var dep = new Department_CL(isn, dcode, parIsn, isNode, kartFlag, name, weight);
                    allDeps.Add(dep);
                }
            }

            // An unknown depIsn is not an error; the default DCODE is returned.
            var targetNode = allDeps.FirstOrDefault(x => x.Isn.Equals(depIsn));
            if (targetNode == null) {
                return centralCartDue;
            }
            var targetFio = targetNode.Name?.ToString();

            // The starting department itself is never tested; the first check is made on its
            // parent.
            while (true) {
                var parentIsn = targetNode.ParentIsn;
                targetNode = allDeps.FirstOrDefault(x => x.Isn.Equals(parentIsn));
                if (targetNode == null) {
                    throw new Exception("Нарушена целостность БД СЭД: в таблице [DEPARTMENT] для должностного лица " + targetFio + " " +
                        string.Format("(ISN = {0}) не найдено подразделение с ISN = {1}.\r\nСообщите об ошибке администратору СЭД.", depIsn, parentIsn));
                }

                // For example, in the chain target → A (flag "0") → B (flag "1"), the walk returns
                // B's DCODE.
                if (targetNode.CardFlag == "1" || targetNode.DCode == "0.") {
                    return targetNode.DCode;
                }

                if (targetNode.ParentIsn == null || targetNode.ParentIsn == 0) {
                    return centralCartDue;
                }
            }
        }

    }
}
