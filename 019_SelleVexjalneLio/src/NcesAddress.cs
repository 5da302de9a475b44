/*
 * Plain address record with street, house, building, postcode and a combined value string.
 */
namespace SelleVex.jalneLio
{
	public class NcesAddress
	{
		public string street
		{
			get;
			set;
		}

		public string house
		{
			get;
			set;
		}

		public string building
		{
			get;
			set;
		}

		public string postcode
		{
			get;
			set;
		}

		public string value
		{
			get;
			set;
		}
	}
}
