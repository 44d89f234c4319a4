using System.ComponentModel;


namespace Morph.CSContracts.Catalog.Results;

/// <summary>
/// A URL computed by a published project. 
/// </summary>
[Description("The URL is the 1st value in the leftmost column computed by a published project.")]
public class ComputedUrlResult : ComputedResultBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ComputedUrlResult"/> class.
    /// </summary>
    public ComputedUrlResult()
    { }

}
