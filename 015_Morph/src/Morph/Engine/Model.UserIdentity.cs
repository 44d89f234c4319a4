using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    public partial class Model
    {
        /// <summary>
        /// The identity of the user the model runs for, handed to formulas (FormulaContext); None
        /// (null) when the run has none.
        /// </summary>
        public FSharpOption<string> mlw { get; set; }
    }
}
