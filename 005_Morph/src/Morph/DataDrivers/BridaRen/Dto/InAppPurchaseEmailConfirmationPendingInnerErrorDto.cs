/*
 * Subclasses InnerErrorDto with no members, so only its type tells it apart.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public sealed class InAppPurchaseEmailConfirmationPendingInnerErrorDto : InnerErrorDto
	{
		public InAppPurchaseEmailConfirmationPendingInnerErrorDto()
		{

		}
	}
}
