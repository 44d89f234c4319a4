/*
 * Wraps one ErrorDto under Error, which stays null until set.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class ErrorResponseDto
	{
		private ErrorDto error;

		public ErrorResponseDto()
		{

		}

		public ErrorDto Error { get => error; set => error = value; }
	}
}
