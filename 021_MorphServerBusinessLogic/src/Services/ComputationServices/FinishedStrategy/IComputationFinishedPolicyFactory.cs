using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy
{
    /// <summary>
    /// Contract of a factory which provides a final action strategy right after a computation is finished
    /// </summary>
    public interface  IComputationFinishedPolicyFactory
    {
        /// <summary>
        /// Provide a replace strategy if necessary
        /// </summary>
        Task<FSharpOption<IComputationFinishedStrategy>> MaybeCreateReplaceStrategy(CatalogEntity catalogEntity, FSharpOption<string> replaceableComputationId);
        
        /// <summary>
        /// Provide no strategy
        /// </summary>
        Task<FSharpOption<IComputationFinishedStrategy>> None();
    }
}
