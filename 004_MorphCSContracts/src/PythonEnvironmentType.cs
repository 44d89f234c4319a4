namespace Morph.CSContracts
{
    ///<summary>
    /// Python environment type.
    ///</summary>
    public enum PythonEnvironmentType
    { 
        ///<summary>
        /// Default
        ///</summary>
        Default = 0,

        ///<summary>
        /// Venv
        ///</summary>
        Venv = 1
    }
}
