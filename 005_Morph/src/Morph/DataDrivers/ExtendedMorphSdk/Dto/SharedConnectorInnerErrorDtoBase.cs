/*
 * Derives from InnerError without adding members or behaviour.
 */
using Morph.Server.Sdk.Dto.Errors;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

public class SharedConnectorInnerErrorDtoBase : InnerError
{
  public SharedConnectorInnerErrorDtoBase() { }
}
