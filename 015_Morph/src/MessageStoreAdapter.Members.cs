// The constructor of the Exchange messages service (MessageStoreAdapter.cs).
using Microsoft.Exchange.WebServices.Data;

internal sealed partial class MessageStoreAdapter
{
    internal MessageStoreAdapter(ExchangeService service)
    {
        Service = service;
    }
}
