/*
 * Contracts for objects that build an HttpRequestMessage or an HttpContent.
 */
using System.Net.Http;

namespace Morph.DataDrivers.Tableau.RestApi
{
	public interface IRequest
	{
		HttpRequestMessage CreateRequestMessage();
	}

	public interface IRequestContent
	{
		HttpContent CreateHttpContent();
	}
}
