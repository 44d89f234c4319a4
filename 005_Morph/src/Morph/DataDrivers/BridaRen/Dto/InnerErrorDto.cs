/*
 * Base type for inner errors, carrying only a Code string.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public class InnerErrorDto
	{
		private string code;

		public InnerErrorDto()
		{

		}

		public string Code { get => code; set => code = value; }
	}
}
