using System.ComponentModel;
using System.Collections.Generic;

namespace Morph.CSContracts
{
    ///<summary>
    /// Project metadata type
    ///</summary>
    public enum ProjectMetadataType
    {
        ///<summary>
        /// Project metadata
        ///</summary>
        [Description("Project metadata")]
        Project,

        ///<summary>
        /// List of connectors
        ///</summary>
        [Description("List of connectors")]
        Connectors,

        ///<summary>
        /// List of parameters
        ///</summary>
        [Description("List of parameters")]
        Parameters,

        ///<summary>
        /// List of modules
        ///</summary>
        [Description("List of modules")]
        Modules,

        ///<summary>
        /// List of groups
        ///</summary>
        [Description("List of groups")]
        Groups,

        ///<summary>
        /// List of tables
        ///</summary>
        [Description("List of tables")]
        Tables,

        ///<summary>
        /// List of actions
        ///</summary>
        [Description("List of actions")]
        Actions,

        ///<summary>
        /// To-do list
        ///</summary>
        [Description("To-do list")]
        TodoList
    }
}
