/*
 * Holds the stored text and URL of one request or response, with its data kind and a multi-part
 * flag; UserRequest refers to two of these rows.
 */
using SelleVex.Enumerates;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelleVex.MelviliaDatabase
{
	[Table("USERS_REQUESTS_DATA")]
	public class UserRequestData : BaseAuditableEntity
	{
		public UserRequestData()
		{			
		}

		/// <summary>
		/// Copies the four arguments as given; audit dates are left for SaveChanges to fill.
		/// </summary>
		public UserRequestData(RequestDataTypeKind requestDataType, bool multiPartReply, string data, string url)
		{
			RequestDataType = requestDataType;
			MultiPartReply = multiPartReply;
			Data = data;
			Url = url;

		}

		[Required]
		public RequestDataTypeKind RequestDataType
		{
			get;
			set;
		}

		public bool MultiPartReply
		{
			get;
			set;
		}

		public string Data
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}
	}
}
