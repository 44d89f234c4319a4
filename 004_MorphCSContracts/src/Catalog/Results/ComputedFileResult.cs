using System.ComponentModel;

namespace Morph.CSContracts.Catalog.Results;

/// <summary>
/// A file path computed by a published project.
/// </summary>
[Description("The file path is the 1st value in the leftmost column computed by a published project.")]
public class ComputedFileResult : ComputedResultBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ComputedFileResult"/> class.
    /// </summary>
    public ComputedFileResult()
    { }

}
