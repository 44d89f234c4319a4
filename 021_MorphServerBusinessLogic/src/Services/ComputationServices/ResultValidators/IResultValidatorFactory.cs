using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators
{
    /// <summary>
    /// A contract of a result validator factory.
    /// </summary>
    public interface IResultValidatorFactory
    {
        /// <summary>
        /// Provide a regular catalog validator 
        /// </summary>
        Task<IResultValidator> CreateValidator(CatalogEntity item);
        /// <summary>
        /// Provide a validator to notify a web hook
        /// </summary>
        Task<IResultValidator> CreateValidator(WebHookEndpointBindingEntity webHookEndpointBindingEntity);
    }
}
