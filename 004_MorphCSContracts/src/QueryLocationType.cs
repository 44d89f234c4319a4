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
        File,
        // The name the database import driver uses for the query stored in the action
        Inline = VisualEditor
    }
}
