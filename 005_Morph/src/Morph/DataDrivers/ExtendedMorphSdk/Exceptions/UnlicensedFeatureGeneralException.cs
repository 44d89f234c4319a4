/*
 * Abstract base for unlicensed-feature errors. It adds nothing beyond handing a code and message
 * to MorphClientGeneralException.
 */
using Morph.Server.Sdk.Exceptions;

namespace Morph.DataDrivers.ExtendedMorphSdk.Exceptions
{
  public abstract class UnlicensedFeatureGeneralException : MorphClientGeneralException
  {
    protected UnlicensedFeatureGeneralException(string code, string message)
      : base(code, message)
    {
    }
  }
}
