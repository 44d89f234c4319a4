/*
 * Carries free-text notes and a license count held as text, not a number, so nothing is parsed
 * here.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class IntentPayloadDto
	{
		private string notes;
		private string licensesCountText;

		public IntentPayloadDto()
		{

		}

		public string Notes { get => notes; set => notes = value; }

		public string LicensesCountText { get => licensesCountText; set => licensesCountText = value; }
	}
}
