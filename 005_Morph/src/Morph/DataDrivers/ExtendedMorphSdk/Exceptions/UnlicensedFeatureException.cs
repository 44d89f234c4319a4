/*
 * Sealed, concrete unlicensed-feature error that passes its code and message straight to the
 * abstract base.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Exceptions
{
    public sealed class UnlicensedFeatureException : UnlicensedFeatureGeneralException
    {
        public UnlicensedFeatureException(string code, string message)
            : base(code, message)
        {
        }
    }
}
