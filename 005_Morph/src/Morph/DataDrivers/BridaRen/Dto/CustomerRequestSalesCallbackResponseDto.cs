/*
 * Wraps the single message string of a sales callback response.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class CustomerRequestSalesCallbackResponseDto
	{
		private string message;

		public CustomerRequestSalesCallbackResponseDto()
		{

		}

		public string Message { get => message; set => message = value; }
	}
}
