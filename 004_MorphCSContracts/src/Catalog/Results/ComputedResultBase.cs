using System;

namespace Morph.CSContracts.Catalog.Results;

/// <summary>
/// Base class for computed results. Specifically, datasets, files or
/// urls.
/// </summary>
public abstract class ComputedResultBase : CatalogResultBase
{
    /// <summary>
    /// Starts empty rather than null so reads never need a null check before the path is assigned.
    /// </summary>
    private string _projectPath = String.Empty;

    protected ComputedResultBase()
	{ }

	public string ProjectPath
    {
        get { return _projectPath; }
        set { _projectPath = value; }
    }

}
