namespace Morph.CSContracts
{
    ///<summary>
    /// Query location
    ///</summary>
    public enum QueryLocationType
    {
        ///<summary>
        /// Visual editor
        ///</summary>
        VisualEditor,
        ///<summary>
        /// SQL file
        ///</summary>
        File
    }
}
