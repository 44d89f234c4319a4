/*
 * Holds a customer's postal address as six plain strings with no validation and no defaults, so
 * every field stays null until set. CustomerDetailsDto carries it as its CustomerAddress.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class CustomerAddressDto
	{
		private string addressLine1;
		private string addressLine2;
		private string city;
		private string countryCode;
		private string postalCode;
		private string state;

		public CustomerAddressDto()
		{

		}

		public string AddressLine1 { get => addressLine1; set => addressLine1 = value; }

		public string AddressLine2 { get => addressLine2; set => addressLine2 = value; }

		public string City { get => city; set => city = value; }

		public string CountryCode { get => countryCode; set => countryCode = value; }

		public string PostalCode { get => postalCode; set => postalCode = value; }

		public string State { get => state; set => state = value; }
	}
}
