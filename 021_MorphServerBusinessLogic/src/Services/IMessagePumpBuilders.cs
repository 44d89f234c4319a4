namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// First step of building a message pump: whether messages may be enqueued before it is launched.
    /// </summary>
    public interface IMessagePumpConcurrencyBuilder<TMessage>
    {
        IMessagePumpHandlerBuilder<TMessage> EnsureLaunched();
        IMessagePumpHandlerBuilder<TMessage> AllowEnqueueWithoutLaunch();
    }

    /// <summary>
    /// Second step: one handler per message type, then the pump.
    /// </summary>
    public interface IMessagePumpHandlerBuilder<TMessage>
    {
        IMessagePumpHandlerBuilder<TMessage> HandleWith<TMessageType>(MessagePump<TMessage>.MessageHandler<TMessageType> handler);
        MessagePump<TMessage> Build();
    }
}
