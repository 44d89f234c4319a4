using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// The mode defines how to check if a row is empty and should be removed
    ///</summary>
    public enum RemoveEmptyRowsMode
    {
        ///<summary>
        /// All values in the row are empty values (NULLs, usually)
        ///</summary>
        [Description("All values are empty values")]
        Empty,
        ///<summary>
        /// All values in the row are empty values (NULLs, usually) or whitespace
        ///</summary>
        [Description("All values are empty or whitespace")]
        EmptyOrWhitespace,    
    }
}
