
/*
 * Defines the request and result shapes for evaluating a catalog asset. The request names the
 * asset and maps each parameter name to an array of values. The result is an abstract base with
 * two subclasses, a URL to go to or a reason. Callers tell the two cases apart by checking the
 * runtime type.
 */
namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public class CatalogEvaluateAssetRequest
{
    private Guid _assetId;
    /// <summary>
    /// Starts empty. Each key maps to an array, so one parameter can carry several values.
    /// </summary>
    private Dictionary<string, string[]> _parameterValues = new Dictionary<string, string[]>();
    
    public Guid AssetId
    {
        get { return _assetId; }
        set { _assetId = value; }
    }
    
    public Dictionary<string, string[]> ParameterValues
    {
        get { return _parameterValues; }
        set { _parameterValues = value; }
    }
}

public abstract class CatalogEvaluateAssetResponse
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class GoToUrl : CatalogEvaluateAssetResponse
    {
        /// <summary>
        /// Null until set.
        /// </summary>
        private string _url;
        
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    public class Unknown : CatalogEvaluateAssetResponse
    {
        /// <summary>
        /// Null until set.
        /// </summary>
        private string _reason;
        
        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }
    }
}
