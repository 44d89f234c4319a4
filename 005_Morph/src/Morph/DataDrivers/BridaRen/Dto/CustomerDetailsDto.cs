/*
 * Groups a customer's full name, organization, tax id and a nested CustomerAddressDto. The address
 * starts null, not empty, so readers must check it before reading its fields.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class CustomerDetailsDto
	{
		private string personFullName;
		private string organization;
		private CustomerAddressDto customerAddress;
		private string taxId;

		public CustomerDetailsDto()
		{

		}

		public string PersonFullName { get => personFullName; set => personFullName = value; }

		public string Organization { get => organization; set => organization = value; }

		public CustomerAddressDto CustomerAddress { get => customerAddress; set => customerAddress = value; }

		public string TaxId { get => taxId; set => taxId = value; }
	}
}
