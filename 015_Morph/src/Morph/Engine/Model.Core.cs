using Microsoft.FSharp.Core;
using Morph.CSContracts.Parameters;

namespace Morph.Engine
{
    /// <summary>
    /// The names under which the external-program and Excel command runners read the model.
    /// </summary>
    public partial class Model
    {
        /// <summary>Gets the parameters of the module (Parameters).</summary>
        public ParameterCollection parameters => Parameters;

        /// <summary>Gets the project whose connectors and paths the module's actions read (Project).</summary>
        public Morph.CSContracts.Project dataSources => ModuleValue.Project;

        /// <summary>Gets the project that holds the module (Project, under the name ExcelCommand reads).</summary>
        public Morph.CSContracts.Project dsProvider => ModuleValue.Project;

        /// <summary>Gets the parameters of the module (Parameters, under the name ExcelCommand reads).</summary>
        public ParameterCollection dsInterpreter => Parameters;

        /// <summary>Gets the count of steps run so far on the model (StepCount).</summary>
        public FSharpRef<int> progress => StepCountValue;

        /// <summary>Gets the connectors of the project that holds the module (Project.DataConnectors, under the name the Pushover sender reads).</summary>
        public Morph.CSContracts.DataConnectors.DataConnectorCollection DataConnectors => ModuleValue.Project.DataConnectors;
    }
}
