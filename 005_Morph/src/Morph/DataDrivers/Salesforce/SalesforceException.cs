using System;

namespace Morph.DataDrivers.Salesforce
{
  public class SalesforceException : Exception
  {
    private readonly bool isGranular;

    /// <summary>
    /// isGranular is fixed at construction and exposed read-only.
    /// </summary>
    public SalesforceException(string message, bool isGranular)
      : base(message) =>
      this.isGranular = isGranular;

    /// <summary>
    /// Gets a value indicating whether exception is granular
    /// </summary>
    public bool IsGranular
    {
      get { return this.isGranular; }
    }
  }
}
