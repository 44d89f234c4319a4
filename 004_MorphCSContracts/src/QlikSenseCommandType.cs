using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Qlik sense command
    ///</summary>
    public enum QlikSenseCommandType
    {
        ///<summary>
        /// Trigger QMC task execution
        ///</summary>
        [Description("Trigger QMC Task")]
        RunTask,

        ///<summary>
        /// Reload application
        ///</summary>
        [Description("Reload App")]
        ReloadApp
    }
}
