namespace Morph.CSContracts.Actions;


/// <summary>
/// Represents a collection of dependency types.
/// </summary>
public class DependencyTypeCollection : EnumCollection<DependencyType>
{
    #region Constructors
    /// <summary>
    /// Constructs new instance
    /// </summary>
    public DependencyTypeCollection() { }

    /// <summary>
    /// Constructs new instance
    /// </summary>
    public DependencyTypeCollection(IEnumerable<DependencyType> items) { AddRange(items); }

    /// <summary>
    /// Makes a copy of the collection
    /// </summary>
    /// <returns></returns>
    public DependencyTypeCollection Clone()
    {
        // The copy is a new collection filled from this one's items, so later adds or removes on
        // either leave the other unchanged.
        return new DependencyTypeCollection(this);
    }
    #endregion
}
