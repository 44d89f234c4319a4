using System.ComponentModel;

namespace Morph.CSContracts.Catalog.Results;


/// <summary>
/// A computed asset that returns no results.
/// </summary>
[Description("This asset executes a project and returns nothing.")]
public class ExporterResult : ComputedResultBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExporterResult"/> class.
    /// </summary>
    public ExporterResult()
    { }

}
