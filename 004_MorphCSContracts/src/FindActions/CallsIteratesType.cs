/*
 * Selects the target of a call or iterate match: module, project, or either, the default.
 */
using System.ComponentModel;

namespace Morph.CSContracts.FindActions
{
    public enum CallsIteratesType
    {
        [Description("Module or project")]
        ModuleOrProject = 0,

        [Description("Module")]
        Module,

        [Description("Project")]
        Project
    }
}
