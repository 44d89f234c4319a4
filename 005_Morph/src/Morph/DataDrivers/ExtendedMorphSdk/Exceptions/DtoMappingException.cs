/*
 * Derives straight from Exception, so handlers that catch the Morph client base exceptions do not
 * catch it.
 */
using System;

namespace Morph.DataDrivers.ExtendedMorphSdk.Exceptions
{
  public class DtoMappingException : Exception
  {
    public DtoMappingException(string message)
      : base(message)
    {
    }
  }
}
