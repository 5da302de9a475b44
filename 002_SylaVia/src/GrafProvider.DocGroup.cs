/*
 * Reads one document group by its due code through getDocgroupCl and builds an EdDocGroupModel
 * from it, translating the textual rcType into RcType. Returns null when the service finds no
 * group.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows;

namespace SylaVia {
	public sealed partial class GrafProvider : BaseProvider, IDeloProvider {
		public async Task<EdDocGroupModel> GetDocGroupAsync(string due) {
			// JsonConvert.ToString produces a quoted and escaped JSON string literal, which
			// GraphQL string syntax accepts, so quotes or backslashes in due cannot break the
			// query. A null due is sent as an empty string.
			var query = "{getDocgroupCl(due:" + JsonConvert.ToString(due ?? "") + "){isnNode,due,isNode,classifName,shablon,rcType,eDocument,layer}}";
			var data = await this.ExecuteDynamicAsync(query);
			if (data.data.getDocgroupCl != null) {
				int isn = Convert.ToInt32(data.data.getDocgroupCl.isnNode);
				string cardCode = data.data.getDocgroupCl.due;
				string catalog = (string)data.data.getDocgroupCl.classifName;
				string fileClID = (string)data.data.getDocgroupCl.shablon;
				var isNode = Convert.ToInt32(data.data.getDocgroupCl.isNode);
				string rcKind = (string)data.data.getDocgroupCl.rcType;
				var eDocIsn = Convert.ToInt32(data.data.getDocgroupCl.eDocument);
				var layer = Convert.ToInt32(data.data.getDocgroupCl.layer);
				RcType rcType;
				// Four known names map to RcType members. Any other value, including null, throws,
				// so an unknown type fails the whole call instead of returning a model.
				switch (rcKind) {
					case "Unspecified":
						rcType = RcType.НеОпределен;
						break;
					case "Incoming":
						rcType = RcType.Входящий;
						break;
					case "CitizenLetter":
						rcType = RcType.Письмо;
						break;
					case "Outgoing":
						rcType = RcType.Исходящий;
						break;
					default:
						throw new Exception("Не удалось определить тип РК.");
				}
				// The raw rcType text is also kept in RcKindByGraph, next to the mapped enum
				// value.
				return new EdDocGroupModel(isn, cardCode, catalog, fileClID, isNode, rcType, eDocIsn, layer) { RcKindByGraph = rcKind };
			}
			return null;
		}
	}
}
