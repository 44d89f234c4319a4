/*
 * Builds a per-tenant API client and turns its notification callbacks into events posted on the
 * event bus pipe. createClient takes the client, tenant id and config from the factory and creates
 * one handler per callback. It subscribes those handlers and returns them in a
 * ConnectionDefinition. release later detaches the same handler instances from that client. Each
 * forwarded event gets a new Guid string as its message id.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Attributors;
using Morph.Server.FSLogic.Attributors.RoleClaims;
using Morph.Server.FSLogic.Interfaces;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Models;
using Morph.WebHook.Client;
using App.Connectors;

namespace Morph.Server.FSLogic.WebHooks {



[Serializable]
public partial class GatewaySignalListener : IGatewaySignalListener
{


  internal IWebHookGatewaySettingResolver settings;
  internal IEventBusPipe<GatewaySignalListener> pipe;
  internal IInitiatorContextFactory initiatorContextFactory;
  internal IWebHookApiClientFactory clientFactory;
  internal FSharpOption<ConnectionDefinition> _connectionDefinition;
  internal bool _completedState;
  internal System.Threading.CancellationTokenSource _connectionCts;
  /// <summary>
  /// One log handler shared by every client this listener creates. release removes whatever this
  /// field holds at that time, so it must not be reassigned while a client built with it is still
  /// attached.
  /// </summary>
  internal SignalRLogDelegate signalrlog;

  Task IGatewaySignalListener.StartAsync()
  {
    return StartAsync();
  }

  Task IGatewaySignalListener.StopAsync()
  {
    return StopAsync();
  }

  Task IGatewaySignalListener.ShutdownAsync()
  {
    return ShutdownAsync();
  }

  /// <summary>
  /// The sender string picks the initiator context for each message. The handler starts the send
  /// and returns without waiting for delivery.
  /// </summary>
  internal MessageNotificationDelegate webHookDg<a>(FSharpFunc<string,a> initiator) where a:InitiatorContext => new MessageNotificationDelegate( (sender, args) =>
  {
    var context = initiator.Invoke(sender);
    _ = pipe.SendAsync(context, new DistributedWebHookMessageEvent(args.Payload), new MessageMetaData(Guid.NewGuid().ToString(),null)).ConfigureAwait(false);
  });

  internal WebTaskNotificationDelegate webTaskDg<a>(FSharpFunc<string,a> initiator) where a:InitiatorContext => new WebTaskNotificationDelegate( (sender,args) =>
  {
    var context = initiator.Invoke(sender);
    _ = pipe.SendAsync(context, new WebToMorphTaskEvent(args.Payload), new MessageMetaData(Guid.NewGuid().ToString(),null)).ConfigureAwait(false);
  });


  /// <summary>
  /// Unlike the message and task handlers, this one uses a single system initiator captured up
  /// front and tags each event with the tenant id.
  /// </summary>
  internal WebHookNotificationDelegate gatewaypushnotificationDg(InitiatorContext initiator, string tenantId) => new WebHookNotificationDelegate( (sender, args) =>
  {
    _ = pipe.SendAsync(initiator, new DistributedWebHookEvent(tenantId, args.ApplicationName, args.Payload) , new MessageMetaData(Guid.NewGuid().ToString(),null)).ConfigureAwait(false);
  });

  /// <summary>
  /// The delegate type must return a Task. This handler returns one that is already complete and
  /// does not wait for the closed event to be sent.
  /// </summary>
  internal LongReconnectDelegate hardreconnect(InitiatorContext initiator, string tenantId) => new LongReconnectDelegate((sender, args) =>
  {
    _ =  pipe.SendAsync(initiator,new DistributedWebHookClosedEvent(tenantId) as WebHookSignalREvent,new MessageMetaData(Guid.NewGuid().ToString(), null));
    return System.Threading.Tasks.Task.CompletedTask;
  });

  internal ConnectionDefinition createClient()
  {
    var tup = clientFactory.BuildTenantApiClient();
    var tenantId = tup.Item2;
    var config = tup.Item3;
    var client = tup.Item1;
    client.LogSignalRHeartbeat = false;
    // Per-sender initiators for incoming messages and web tasks. Gateway pushes and reconnects
    // share the single system initiator built next.
    FSharpFunc<string,InitiatorContext> initiatorwebhook  =  new ComparisonHelpers.cni.MessageInitiatorFactory(this, tenantId);
    FSharpFunc<string,InitiatorContext> initiatorWorktask = new ComparisonHelpers.cni.WebTaskInitiatorFactory(this, tenantId);
    var systemInitiator = initiatorContextFactory.ForSystemModule<GatewaySignalListener>();
    var webhookdg = webHookDg(initiatorwebhook);
    var longreconnectdg = hardreconnect(systemInitiator, tenantId);
    var worktaskdg = webTaskDg(initiatorWorktask);
    var gatewayhookdg = gatewaypushnotificationDg(systemInitiator, tenantId);
    client.OnWebHookNotification += gatewayhookdg;
    client.OnWebHookMessageNotification += webhookdg; 
    client.OnWebTaskNotification += worktaskdg;
    client.OnSignalRLog += signalrlog;
    client.OnLongReconnect += longreconnectdg;

    // The handler instances are returned because removing a delegate only works with the same
    // instances. A newly built lambda would not match the subscribed one.
    return new ConnectionDefinition(client, webhookdg,worktaskdg, longreconnectdg, gatewayhookdg, tenantId, config.BaseUrl);
  }
  
  /// <summary>
  /// Undoes the subscriptions from createClient on the client that the definition holds.
  /// </summary>
  internal void release(ConnectionDefinition connectionDefinition)
  {
    connectionDefinition.hrz.OnSignalRLog -= signalrlog;
    connectionDefinition.hrz.OnWebHookMessageNotification -= connectionDefinition.hsa;
    connectionDefinition.hrz.OnLongReconnect -= connectionDefinition.hsc;
    connectionDefinition.hrz.OnWebTaskNotification -= connectionDefinition.hsb;  
    connectionDefinition.hrz.OnWebHookNotification -= connectionDefinition.hsd;
  }
  


  
}

}
