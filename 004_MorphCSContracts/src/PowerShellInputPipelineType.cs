namespace Morph.CSContracts
{
    ///<summary>
    /// Powershell input pipeline type
    ///</summary>
    public enum PowerShellInputPipelineType
    {
        ///<summary>
        /// None
        ///</summary>
        None = 0,

        ///<summary>
        /// Column
        ///</summary>
        Column = 1,

        ///<summary>
        /// Table
        ///</summary>
        Table = 2
    }
}
