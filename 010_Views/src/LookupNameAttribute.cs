using System;

/// <summary>
/// Defines a lookup name attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
internal sealed class LookupNameAttribute: Attribute {

    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="LookupNameAttribute"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public LookupNameAttribute(string name) {
        // Null is rejected and an empty string is accepted. A class may carry several of these
        // attributes, and subclasses do not inherit them.
        _name = name ?? throw new ArgumentNullException(nameof(name));
    }

    #endregion Constructors

    #region Fields (1)

    /// <summary>
    /// The name.
    /// </summary>
    private readonly string _name;

    #endregion Fields

    #region Methods (1)

    // Public Methods (1) 

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <returns>The name.</returns>
    public string GetLookupName() {
        return _name;
    }
   #endregion Methods

}
