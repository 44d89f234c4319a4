/*
 * A SafeCircularBuffer whose base constructor is always given 10; this subclass sets nothing else.
 */
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class ApiTransactionsCircularBuffer<T> : SafeCircularBuffer<T>
{
    public ApiTransactionsCircularBuffer() : base(10)
    {
    }
}
