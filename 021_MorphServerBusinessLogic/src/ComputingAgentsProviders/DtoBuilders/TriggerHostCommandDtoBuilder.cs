/*
 * Translates trigger host commands between model types and their transport dtos, in both
 * directions. A top-level command is a poller or listener command wrapping an inner command, a
 * health check, or shutdown. The public ToModel and ToDto switch on that case and pass the inner
 * command to the poller and listener converters. Executor ids, execution ids and repository tokens
 * become strings or dtos and are rebuilt on the way back. Configurations travel as XML strings,
 * which DeserializeConfiguration parses again using the trigger hook id of the enclosing executor
 * key. Any case that is not matched throws NotSupportedException.
 */
namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using System;
using System.Xml.Linq;
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

/// <summary>
/// Extension methods for creating model / dto classes.
/// </summary>
public static class TriggerHostCommandDtoBuilder
{
    /// <summary>
    /// Converts a TriggerHostCommandDto <paramref name="dto"/>  to the equivalent model object.
    /// </summary>
    /// <param name="dto">The dto instance to convert into model. Cannot be null.</param>
    /// <exception cref="ArgumentNullException"><paramref name="dto"/> is null.</exception>
    /// <exception cref="NotSupportedException">dto is of an unsupported type.</exception>
    public static TriggerHostCommand ToModel(TriggerHostCommandDto dto)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));

        switch (dto)
        {
            case TriggerHostCommandDto.PollerCommand dtoCommand:
                // The executor key is parsed first because it is needed twice: it is stored on the
                // command, and its TriggerHookId is passed down so the inner configuration XML can
                // be read against it.
                var executorPollerInstanceId = TriggerExecutorInstanceKey.FromString(dtoCommand.ExecutorInstanceId);
                return TriggerHostCommand.NewPollerCommand(
                    executorPollerInstanceId,
                    ToPollerCommandModel(dtoCommand.Command, executorPollerInstanceId)
                );

            case TriggerHostCommandDto.ListenerCommand dtoCommand:
                // Same order as the poller branch: the parsed key feeds both the command and the
                // configuration reader.
                var executorListenerInstanceId = TriggerExecutorInstanceKey.FromString(dtoCommand.ExecutorInstanceId);
                return TriggerHostCommand.NewListenerCommand(
                    executorListenerInstanceId,
                    ToListenerCommandModel(dtoCommand.Command, executorListenerInstanceId)
                );

            // Shutdown carries no data, so it maps to the single static model value.
            case TriggerHostCommandDto.Shutdown:
                return TriggerHostCommand.Shutdown;

            case TriggerHostCommandDto.HealthCheck dtoCommand:
                // The check id is the only payload and is passed through unchanged.
                return TriggerHostCommand.NewHealthCheck(dtoCommand.CheckId);

            default:
                throw new NotSupportedException("Unknown TriggerHostCommandDto type");
        }
    }

    /// <summary>
    /// Converts a TriggerHostCommand <paramref name="command"/> to the equivalent dto object.
    /// </summary>
    /// <param name="command">The model instance to convert into dto. Cannot be null.</param>
    /// <exception cref="ArgumentNullException"><paramref name="command"/> is null.</exception>
    /// <exception cref="NotSupportedException">command is of an unsupported type.</exception>
    public static TriggerHostCommandDto ToDto(TriggerHostCommand command)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));

        switch (command)
        {
            case TriggerHostCommand.PollerCommand pollerCommand:
                // The executor key is written with AsString, the form that ToModel reads back with
                // FromString.
                return new TriggerHostCommandDto.PollerCommand
                {
                    Command = ToPollerCommandDto(pollerCommand),
                    ExecutorInstanceId = pollerCommand.executorInstanceId.AsString()
                };

            case TriggerHostCommand.ListenerCommand listenerCommand:
                return new TriggerHostCommandDto.ListenerCommand
                {
                    Command = ToListenerCommandDto(listenerCommand),
                    ExecutorInstanceId = listenerCommand.executorInstanceId.AsString()
                };

            case TriggerHostCommand.HealthCheck healthCheck:
                return new TriggerHostCommandDto.HealthCheck
                {
                    CheckId = healthCheck.checkId
                };

            default:
                // Shutdown is tested through IsShutdown rather than a type pattern, so it is
                // reached only after all the typed cases fail to match.
                if(command.IsShutdown) return new TriggerHostCommandDto.Shutdown();

                throw new NotSupportedException();
        }
    }

    private static ListenerHostCommandDto ToListenerCommandDto(TriggerHostCommand.ListenerCommand listenerCommand)
    {
        switch (listenerCommand.command)
        {
            // Registration is the only listener case that carries the repository token and
            // execution id. Reconfiguration sends only the new configuration XML.
            case ListenerHostCommand.RegisterListener rl:
                return new ListenerHostCommandDto.RegisterListener
                    {
                        ListenerConfigurationXml = rl.configuration.ToSerializedString(),
                        RepositoryToken = RepositoryTokenDtoBuilder.ToDto(rl.repositoryToken),
                        TriggerExecutionId = rl.executionId.AsString()
                    };
                
            // Unregister has no fields, so it is matched with a guard on IsUnregisterListener
            // rather than a type pattern.
            case ListenerHostCommand l when l.IsUnregisterListener:
                return new ListenerHostCommandDto.UnregisterListener();

            case ListenerHostCommand.ReconfigureListener rl:
                return new ListenerHostCommandDto.ReconfigureListener
                    {
                        ListenerConfigurationXml = rl.Item.ToSerializedString()
                    };

            default:
                // programming error and should discover in testing
                throw new NotSupportedException();
        }
    }

    private static PollerHostCommandDto ToPollerCommandDto(TriggerHostCommand.PollerCommand pollerCommand)
    {
        switch (pollerCommand.command)
        {
            // For pollers, the token and execution id travel with ExecutePolling rather than with
            // registration, which carries only configuration XML.
            case PollerHostCommand.RegisterPoller registerPoller:
                return new PollerHostCommandDto.RegisterPoller
                    {
                        PollerConfigurationXml = registerPoller.Item.ToSerializedString()
                    };

            // UnregisterPoller and CancelPolling carry no fields and are told apart only by their
            // Is flags.
            case PollerHostCommand p when p.IsUnregisterPoller:
                return new PollerHostCommandDto.UnregisterPoller();

            case PollerHostCommand p when p.IsCancelPolling:
                return new PollerHostCommandDto.CancelPolling();
            
            case PollerHostCommand.ReconfigurePoller reconfigurePoller:
                return new PollerHostCommandDto.ReconfigurePoller
                    {
                        PollerConfigurationXml = reconfigurePoller.Item.ToSerializedString()
                    };

            case PollerHostCommand.ExecutePolling executePolling:
                return new PollerHostCommandDto.ExecutePolling()
                    {
                        RepositoryToken = RepositoryTokenDtoBuilder.ToDto(executePolling.repositoryToken),
                        TriggerExecutionId = executePolling.executionId.AsString()
                    };

            default:
                // programming error and should discover in testing
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Used for both poller and listener configurations, despite the parameter name. Null or empty
    /// XML throws ArgumentNullException, and malformed XML makes XElement.Parse throw. A read
    /// result other than KnownConfiguration throws NotSupportedException. A known configuration of
    /// a different type than T fails the cast with InvalidCastException. The reader is given only
    /// the TriggerOwner of the source id.
    /// </summary>
    internal static T DeserializeConfiguration<T>(string pollerConfigurationXml, CompositeTriggerSourceId compositeTriggerSourceId)
        where T : TriggerSourceConfiguration
    {
        if (string.IsNullOrEmpty(pollerConfigurationXml))
            throw new ArgumentNullException(nameof(pollerConfigurationXml));

        var element = XElement.Parse(pollerConfigurationXml);

        if (NotificationSourceConfigurationReader.Instance.ReadFromXml(element, compositeTriggerSourceId.TriggerOwner) is not TriggerReadResult.KnownConfiguration known)
            throw new NotSupportedException();

        return (T)known.Item;
    }

    /// <summary>
    /// Internal, unlike its listener counterpart. It needs the executor key only to read
    /// configuration XML for the register and reconfigure cases.
    /// </summary>
    internal static PollerHostCommand ToPollerCommandModel(PollerHostCommandDto dto,
        TriggerExecutorInstanceKey triggerExecutorInstanceKey)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));

        switch (dto)
        {
            // ExecutePolling needs no configuration. It rebuilds the repository token and
            // execution id from their dto forms.
            case PollerHostCommandDto.ExecutePolling ep:
                return PollerHostCommand.NewExecutePolling(
                    repositoryToken: RepositoryTokenDtoBuilder.ToModel(ep.RepositoryToken),
                    executionId: TriggerExecutionId.FromString(ep.TriggerExecutionId));

            case PollerHostCommandDto.ReconfigurePoller rp:
                return PollerHostCommand.NewReconfigurePoller(
                    DeserializeConfiguration<PollerConfiguration>(rp.PollerConfigurationXml,
                        triggerExecutorInstanceKey.TriggerHookId));

            case PollerHostCommandDto.RegisterPoller rp:
                return PollerHostCommand.NewRegisterPoller(
                    DeserializeConfiguration<PollerConfiguration>(rp.PollerConfigurationXml,
                        triggerExecutorInstanceKey.TriggerHookId));

            case PollerHostCommandDto.UnregisterPoller:
                // Returns the shared static value for this fieldless case rather than a new
                // object.
                return PollerHostCommand.UnregisterPoller;

            case PollerHostCommandDto.CancelPolling:
                return PollerHostCommand.CancelPolling;

            default:
                // programming error and should discover in testing
                throw new NotSupportedException();
        }
    }
    
    private static ListenerHostCommand ToListenerCommandModel(ListenerHostCommandDto dto,
        TriggerExecutorInstanceKey triggerExecutorInstanceKey)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));

        switch (dto)
        {
            // Register rebuilds all three parts that ToListenerCommandDto wrote: configuration,
            // repository token and execution id.
            case ListenerHostCommandDto.RegisterListener rl:
                return ListenerHostCommand.NewRegisterListener(
                    DeserializeConfiguration<ListenerConfiguration>(rl.ListenerConfigurationXml, triggerExecutorInstanceKey.TriggerHookId),
                    RepositoryTokenDtoBuilder.ToModel(rl.RepositoryToken),
                    TriggerExecutionId.FromString(rl.TriggerExecutionId));
        
            case ListenerHostCommandDto.ReconfigureListener rl:
                return ListenerHostCommand.NewReconfigureListener(
                    DeserializeConfiguration<ListenerConfiguration>(rl.ListenerConfigurationXml, triggerExecutorInstanceKey.TriggerHookId)
                );
        
            case ListenerHostCommandDto.UnregisterListener:
                return ListenerHostCommand.UnregisterListener;
        
            default:
                // programming error and should discover in testing
                throw new NotSupportedException();
        }
    }
}
