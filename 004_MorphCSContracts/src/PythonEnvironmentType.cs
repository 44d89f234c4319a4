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
        Venv = 1,

        // The name the launcher's Python job dialog reads (ToString still gives Venv, under which the type is saved).
        VirtualEnv = Venv
    }
}
