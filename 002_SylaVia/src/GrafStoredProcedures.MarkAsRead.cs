/*
 * Clears the unread mark on a folder item by document kind. Kinds 1, 2 and 3 share one mutation
 * that sets greenFlag to 0 on the folder item. Kind 7 uses a separate project mutation. Any other
 * kind sends nothing and returns without error.
 */
#pragma warning disable 1591

namespace SylaVia
{
    using System;
    using System.Threading.Tasks;
    using EdModels;
    using DravoLio;

    public sealed partial class GrafStoredProcedures : _BaseSubProvider, IStoredProcedures
    {
        public async Task MarkFolderItemAsReadAsync(int folderItemIsn, int docKind)
        {
			// Kinds 1, 2 and 3 reset greenFlag to 0 on the folder item record itself.
			if (docKind == 1 || docKind == 2 || docKind == 3)
			{
				var curSql = "mutation{updateDocFolderItem(input:{clientMutationId:\"updateDocFolderItem\",data:{isnFolderItem:" + folderItemIsn.ToString() + ",greenFlag: 0}}){success,clientMutationId,message,messageCode,systemMessage}}";
				if (string.IsNullOrEmpty(curSql))
					throw new Exception("Не удалось сформировать запрос изменения данных для типа документа "+ docKind.ToString());
				var jarr = await Owner.ExecuteDynamicAsync(curSql);
				ErrorsProcessor.ProcessRequestErrors(jarr);
				ErrorsProcessor.ProcessObjErrors(jarr.data.updateDocFolderItem);
            }
			// Kind 7 calls a dedicated mutation and passes the single item id as its ids argument.
			if (docKind == 7)
			{
				var curSql = "mutation{markPrjFolderItemAsRead(input:{clientMutationId:\"markPrjFolderItemAsRead\",ids:" + folderItemIsn.ToString() + "}){success,clientMutationId,message,messageCode,systemMessage}}";
				if (string.IsNullOrEmpty(curSql))
					throw new Exception("Не удалось сформировать запрос изменения данных для типа документа " + docKind.ToString());
				var jarr = await Owner.ExecuteDynamicAsync(curSql);
				ErrorsProcessor.ProcessRequestErrors(jarr);
				ErrorsProcessor.ProcessObjErrors(jarr.data.markPrjFolderItemAsRead);
			}
		}
    }
}
