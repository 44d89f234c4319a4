/*
 * Carries the contact fields of a sales callback request: name, country, phone, email, a free-text
 * message and the user's time zone. All are plain strings that default to null, and none has its
 * format checked.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class CustomerRequestSalesCallbackRequestDto
	{
		private string name;
		private string country;
		private string phoneNumber;
		private string email;
		private string message;
		private string userTimeZone;

		public CustomerRequestSalesCallbackRequestDto()
		{

		}

		public string Name { get => name; set => name = value; }

		public string Country { get => country; set => country = value; }

		public string PhoneNumber { get => phoneNumber; set => phoneNumber = value; }

		public string Email { get => email; set => email = value; }

		public string Message { get => message; set => message = value; }

		public string UserTimeZone { get => userTimeZone; set => userTimeZone = value; }
	}
}
