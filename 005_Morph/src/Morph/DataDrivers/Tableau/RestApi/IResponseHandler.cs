/*
 * Asynchronously turns an HTTP response, wrapped in OptionallyDisposable, into a result of type T.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Tableau.RestApi
{
	public interface IResponseHandler<T>
	{
        Task<T> HandleResponse( OptionallyDisposable<HttpResponseMessage> responseContainer );
    }
}
