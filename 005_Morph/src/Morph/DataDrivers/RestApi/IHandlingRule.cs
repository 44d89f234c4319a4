/*
 * A rule for HTTP responses. BuildInitialState creates the rule's own state object, CanHandle
 * checks whether a response applies, and Handle receives that state and returns whether to retry
 * or to finish and return.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.RestApi
{
	public interface IHandlingRule
	{
		object BuildInitialState( );
		bool CanHandle( HttpResponseMessage httpResponseMessage );
		Task<NextAction> Handle( object state, HttpResponseMessage httpResponseMessage, CancellationToken cancellationToken );
	}

	public enum NextAction
	{
		Retry,
		FinishNReturn,
	}
}
