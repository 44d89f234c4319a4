/*
 * Holds one cross-origin policy: allowed origins, methods and headers, headers exposed to the
 * caller, credential support and how long a preflight answer may be cached. The lists are filled
 * after construction, the AllowAny flags are worked out from them on each read, and origin checks
 * go through the replaceable IsOriginAllowed delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Infrastructure.Cors;

/// <summary>
/// Codes taken from https://github.com/aspnet/AspNetCore/blob/master/src/Middleware/CORS/src/Infrastructure/CorsPolicy.cs
/// </summary>
public class CorsPolicy
{
  public IList<string> ExposedHeaders { get; } = new List<string>();
  public IList<string> Headers { get; } = new List<string>();
  public IList<string> Methods { get; } = new List<string>();
  public IList<string> Origins { get; } = new List<string>();
  private TimeSpan? _preflightMaxAge;
  
  public CorsPolicy()
  {
    // The default delegate reads Origins on each call, so origins added after construction are
    // still seen; callers may swap in their own check through the setter.
    IsOriginAllowed = DefaultIsOriginAllowed;
  }                                                                                                                
                                                                                     
  /// <summary>
  /// True only when the list holds exactly one entry, "*": ["*"] gives true, while ["*", "X-Id"] or
  /// ["x-id"] give false. The same rule holds for methods and origins below.
  /// </summary>
  public bool AllowAnyHeader => Headers?.Count == 1 && (Headers.Count == 1 && Headers[0] == "*");

  public bool AllowAnyMethod => Methods?.Count == 1 && (Methods.Count == 1 && Methods[0] == "*");

  public bool AllowAnyOrigin => Origins?.Count == 1 && (Origins.Count == 1 && Origins[0] == "*");

  public Func<string, bool> IsOriginAllowed { get; set; }

  public TimeSpan? PreflightMaxAge
  {
    get => _preflightMaxAge;
    set
    {
      // A null value compares as false here, so null is accepted and clears the limit; only a
      // negative span such as -1 s throws.
      if (value < TimeSpan.Zero)
      {
        throw new ArgumentOutOfRangeException(nameof(value), "Preflight MaxAge OutOfRange");
      }

      _preflightMaxAge = value;
    }
  }

  public bool SupportsCredentials { get; set; }

  public override string ToString()
  {
    var builder = new StringBuilder();
    builder
      .Append("AllowAnyHeader: ")
      .Append(AllowAnyHeader)
      .Append(", AllowAnyMethod: ")
      .Append(AllowAnyMethod)
      .Append(", AllowAnyOrigin: ")
      .Append(AllowAnyOrigin)
      .Append(", PreflightMaxAge: ")
      .Append(PreflightMaxAge == null ? "null" : PreflightMaxAge.Value.TotalSeconds.ToString())
      .Append(", SupportsCredentials: ")
      .Append(SupportsCredentials)
      .Append(", Origins: {")
      .Append(string.Join(",", Origins))
      .Append("}")
      .Append(", Methods: {")
      .Append(string.Join(",", Methods))
      .Append("}")
      .Append(", Headers: {")
      .Append(string.Join(",", Headers))
      .Append("}")
      .Append(", ExposedHeaders: {")
      .Append(string.Join(",", ExposedHeaders))
      .Append("}");

    return builder.ToString();
  }
                                                                                  
  private bool DefaultIsOriginAllowed(string origin)
  {
    return Origins.Contains(origin, StringComparer.Ordinal);
  }
}
