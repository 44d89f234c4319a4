namespace Morph.CSContracts.DataConnectors.Capsules
{
    /// <summary>Where a connector's mutable state lives and how its mutable fields are copied back on a save.</summary>
    public enum CapsuleMutableStateMode
    {
        /// <summary>
        /// None is the zero default, meaning no mutable state is tracked.
        /// </summary>
        None        = 0,

        Repository  = 1,

        Capsule     = 2,

        /// <summary>The name the capsule projection gives a connector that keeps no mutable state.</summary>
        Stateless   = None
    }
}
