using System.Collections.Generic;

using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Catalog;

/// <summary>
/// Items can be both models and modules and break that by groups also.  Which groups, inputs and parameters
/// are set in here.
/// </summary>
public class CatalogItemModuleInfo
{
    private string _moduleName = string.Empty;
    public string ModuleName
    {
        get { return _moduleName; }
        set { _moduleName = value; }
    }

    private bool _isDefault = false;
    /// <summary>
    /// Keep at most one default module per item. CatalogItem.Parameters uses SingleOrDefault, which
    /// throws when more than one module is marked default.
    /// </summary>
    public bool IsDefault
    {
        get { return _isDefault; }
        set { _isDefault = value; }
    }

    /// <summary>
    /// Starts as null, so CatalogItem.Parameters can be null even when a default module exists.
    /// </summary>
    private List<ParameterBase> _parameters;
    public List<ParameterBase> Parameters
    {
        get { return _parameters; }
        set { _parameters = value; }
    }
}
