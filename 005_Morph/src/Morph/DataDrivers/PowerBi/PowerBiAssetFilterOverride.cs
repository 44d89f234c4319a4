using Microsoft.Identity.Client;
using Morph.DataServices;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
namespace Morph.DataDrivers.PowerBi;

/// <summary>
/// One filter rule for an asset: a column and the values to keep. Nothing here validates either
/// property, so either may be null.
/// </summary>
public class PowerBiAssetFilterOverride
{
    /// <summary>
    /// Gets or sets the qualified name of a column to filter the asset by.
    /// </summary>
    public string QualifiedColumnName { get; set; }
    /// <summary>
    /// Gets or sets the values to filter the asset to.
    /// </summary>
    public string[] Values { get; set; }
}
