/*
 * Lists the two accepted payment methods, numbered from one.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
	public enum PaymentType
	{
		CreditCard = 1,
		WireTransfer = 2
	}
}
