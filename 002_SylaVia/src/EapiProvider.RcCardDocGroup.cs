/*
 * Loads one document's registration card and document group by joining the document, department
 * and group tables, then maps the first result row into an RcCardDocGroupModel. When no rows come
 * back, or anything throws, callers get a default model instead of an exception.
 */
using System;

namespace SylaVia {
    public sealed partial class EapiProvider : BaseProvider, IDeloProvider {
        public async System.Threading.Tasks.Task<RcCardDocGroupModel> GetRcCardAndDocGroupAsync(int rcIsn) {
            try {
                var executeCommand =
                $"select DOC_RC.DUE_DOCGROUP, DOC_RC.ISN_CARD_REG, DEPARTMENT.CARD_NAME, DEPARTMENT.DUE, DOCGROUP_CL.ISN_NODE, DOCGROUP_CL.CLASSIF_NAME from DOC_RC JOIN DEPARTMENT ON DEPARTMENT.ISN_NODE = DOC_RC.ISN_CARD_REG join DOCGROUP_CL on DOCGROUP_CL.DUE = DOC_RC.DUE_DOCGROUP " +
                $"where ISN_DOC = {rcIsn}";
                var executeResult = await ExecuteDynamicAsync(executeCommand);
                var isValidResult = executeResult.Rows.Count > 0;
                // Only the first row is read; the department code and card name are trimmed.
                return !isValidResult ? new RcCardDocGroupModel() : new RcCardDocGroupModel(
                    Convert.ToInt32(executeResult.Rows[0]["ISN_NODE"]),
                    Convert.ToString(executeResult.Rows[0]["DUE_DOCGROUP"]),
                    Convert.ToString(executeResult.Rows[0]["CLASSIF_NAME"]),
                    Convert.ToInt32(executeResult.Rows[0]["ISN_CARD_REG"]),
                    Convert.ToString(executeResult.Rows[0]["DUE"]).Trim(),
                    Convert.ToString(executeResult.Rows[0]["CARD_NAME"]).Trim());
            } catch {
                // Also catches conversion errors, such as a null ISN_NODE failing Convert.ToInt32.
                return new RcCardDocGroupModel();
            }
        }
    }
}
