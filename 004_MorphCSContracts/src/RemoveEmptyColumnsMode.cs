using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// The mode defines how to check if a column is empty and should be removed
    ///</summary>
    public enum RemoveEmptyColumnsMode
    {
        ///<summary>
        /// All values are empty values (NULLs, usually)
        ///</summary>
        [Description("All values are empty values")]
        Empty,

        ///<summary>
        /// All values are empty values (NULLs, usually) or whitespace
        ///</summary>
        [Description("All values are empty or whitespace")]
        EmptyOrWhitespace,

        ///<summary>
        /// All values are the same
        ///</summary>
        [Description("All values are the same")]
        Constant
    }
}
