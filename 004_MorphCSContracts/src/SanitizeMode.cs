using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Sanitize modes
    ///</summary>
    public enum SanitizeMode
    {
        ///<summary>
        /// Do nothing
        ///</summary>
        [Description("Do nothing")]
        DoNothing,

        ///<summary>
        /// Remove
        ///</summary>
        [Description("Remove")]
        Remove,

        ///<summary>
        /// Remove repeating
        ///</summary>
        [Description("Remove repeating")]
        RemoveRepeating,

        ///<summary>
        /// Replace with spaces
        ///</summary>
        [Description("Replace with spaces")]
        ReplaceWithSpaces
    }
}
