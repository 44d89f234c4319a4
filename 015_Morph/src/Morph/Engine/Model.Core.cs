using Microsoft.FSharp.Core;
using Morph.CSContracts.Parameters;

namespace Morph.Engine
{
    /// <summary>
    /// The names under which the external-program runner reads the model.
    /// </summary>
    public partial class Model
    {
        /// <summary>Gets the parameters of the module (Parameters).</summary>
        public ParameterCollection parameters => ModuleValue.Parameters;

        /// <summary>Gets the project whose connectors and paths the module's actions read (Project).</summary>
        public Morph.CSContracts.Project dataSources => ModuleValue.Project;

        /// <summary>Gets the count of steps run so far on the model (StepCount).</summary>
        public FSharpRef<int> progress => StepCountValue;
    }
}
