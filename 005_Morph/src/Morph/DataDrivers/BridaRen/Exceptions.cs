/*
 * Exceptions raised by the BridaRen driver. UnsupportedVersion covers unknown products or
 * durations. ResponseParseException extends the REST client's ApiClientException and keeps the
 * offending content text. ValidationException covers request parts that cannot be converted.
 */
using Morph.DataDrivers.RestApi.Exceptions;
using System;

namespace Morph.DataDrivers.BridaRen
{
  public sealed class UnsupportedVersion: Exception
  {
    public UnsupportedVersion(string message)
      : base(message)
    { }

    public UnsupportedVersion()
      : base()
    { }

    public UnsupportedVersion(string message, Exception innerException)
      : base(message, innerException)
    { }
  }

  public class ResponseParseException : ApiClientException
  {
    public ResponseParseException(string message, string content)
      : base(message)
    {
      Content = content;
    }

    /// <summary>
    /// Set only through the constructor, so handlers can read the content that caused the error
    /// after catching it.
    /// </summary>
    public string Content { get; }
  }

  public class ValidationException : Exception
  {
    public ValidationException(string message)
      : base(message)
    { }

    public ValidationException(string message, Exception innerException)
      : base(message, innerException)
    { }
  }
}
