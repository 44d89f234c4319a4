using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.WebHook.ApiModels;
using Morph.WebHook.Client;

namespace Morph.Server.FSLogic.Triggers.GatewayPush.Handlers
{
  /// <summary>
  /// Converts document library trigger settings between the web hook DTO,
  /// GatewayPushTriggerData.SharePoint and SharePointGatewayPushConfiguration, and pushes them to
  /// the web hook service.
  /// </summary>
  [Serializable]
  public class SharePointPushHandler : GatewayPushTypeHandlerBase<SharePointTriggerConfigDto, SharePointGatewayPushConfiguration> {
    /// <summary>
    /// Maps a DTO to the domain representation of the gateway push trigger data.
    /// </summary>
    /// <param name="dto">The data transfer object containing source properties to map from. Must not be null.</param>
    /// <returns>
    /// A <see cref="GatewayPushTriggerData"/> instance initialized with the mapped SharePoint push trigger data.
    /// </returns>
    public override GatewayPushTriggerData 
      MapFromDtoTyped(SharePointTriggerConfigDto dto) {
      // Null and empty strings both become None, so a value cleared on the service side reads back
      // the same as one never set.
      FSharpOption<string> siteUrl = OptionExt.SomeIfNotNullOrEmptyString(dto.SiteUrl);
      FSharpOption<string> listId = OptionExt.SomeIfNotNullOrEmptyString(dto.ListId);
      FSharpOption<string> listName = OptionExt.SomeIfNotNullOrEmptyString(dto.ListName);
      FSharpOption<string> folderPath = OptionExt.SomeIfNotNullOrEmptyString(dto.FolderPath);
      bool includeSubfolders = dto.IncludeSubfolders;
      
      string[] s1 = dto.Extensions;
      // An F# None is represented as null at runtime, so the null test on the next lines is how
      // None is detected.
      FSharpOption<string[]> s = s1 == null ? FSharpOption<string[]>.None : FSharpOption<string[]>.Some(s1);
      FSharpOption<string[]> extensions = s;
      // Extensions are never null in the trigger data: a missing list becomes an empty array,
      // which BuildSyncedConfigTyped relies on when it reads Length.
      string[] stringArray = (extensions == null ? Array.Empty<string>() : extensions.Value);
      
      return GatewayPushTriggerData.NewSharePoint(
        new SharePointPushTriggerData(siteUrl, listId, listName, folderPath, includeSubfolders, stringArray));

    }
    
    /// <summary>
    /// Configures the gateway push data for a SharePoint trigger using the provided web hook client and identifier.
    /// </summary>
    /// <param name="data">The gateway push trigger data. Must be of type GatewayPushTriggerData.SharePoint.</param>
    /// <param name="client">The web hook client used to send configuration requests. Cannot be null.</param>
    /// <param name="webhookId">The identifier of the web hook to configure. Cannot be null or empty.</param>
    /// <param name="ct">A cancellation token to observe while waiting for the asynchronous operation to complete.</param>
    /// <returns>A task that represents the asynchronous configuration operation. The task result contains the response from
    /// the web hook service.</returns>
    /// <exception cref="Exception">Thrown if the provided data is not a valid SharePoint trigger configuration.</exception>
    public override Task<WebHookResponseDto> 
      ConfigureAsync(GatewayPushTriggerData data, IWebHookClient client, string webhookId, CancellationToken ct) {
      // Only the SharePoint case is accepted; any other trigger data case throws below instead of
      // being sent.
      if (data is GatewayPushTriggerData.SharePoint sharePoint) {
        SharePointPushTriggerData triggerData = sharePoint.item;
        string[] extensions = triggerData.extensions;
        // Each None option is sent as an empty string rather than left out of the patch, so the
        // service overwrites a stored value instead of keeping it. MapFromDtoTyped maps the empty
        // string back to None.
        var patchDoc = new JsonPatchDocument<SharePointTriggerConfigDto>()
          .Replace(
            dto => dto.SiteUrl, 
            Morph.FSContracts.OptionExt.NoneAsEmptyString(triggerData.siteUrl)
          )
          .Replace(
            dto => dto.ListId, 
            Morph.FSContracts.OptionExt.NoneAsEmptyString(triggerData.listId)
          )
          .Replace(
            dto => dto.ListName, 
            Morph.FSContracts.OptionExt.NoneAsEmptyString(triggerData.listName)
          )
          .Replace(
            dto => dto.FolderPath, 
            Morph.FSContracts.OptionExt.NoneAsEmptyString(triggerData.folderPath)
          )
          .Replace(
            dto => dto.IncludeSubfolders, 
            triggerData.includeSubfolders
          ).Replace(
            dto => dto.Extensions, 
            extensions
          )
        ;
        // The patch holds only replace operations for these six fields; any other field of the
        // service's DTO is not part of this request.
        return client.Configure(webhookId, patchDoc, ct);
      } else {
        throw new Exception("Mismatched trigger data for SharePointPushHandler");
      }
    }

    /// <summary>
    /// Initializes authorization parameters for the specified SharePoint gateway push configuration asynchronously.
    /// </summary>
    /// <param name="_arg1">The SharePoint gateway push configuration for which to initialize authorization. Cannot be null.</param>
    /// <param name="initParams">The initialization parameters containing authorization credentials and other required settings. Cannot be
    /// null.</param>
    /// <param name="client">The web hook client used to configure authorization with the remote service. Cannot be null.</param>
    /// <param name="webhookId">The unique identifier of the web hook to configure. Cannot be null or empty.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation of initializing authorization. The task completes when
    /// authorization has been successfully configured.</returns>
    public override async Task 
      InitializeAuthorizationTyped(SharePointGatewayPushConfiguration _arg1, GatewayPushAuthorizationInitParams initParams, IWebHookClient client, string webhookId, CancellationToken ct) {
      // The user name and password functions are called at this point, so the values used are the
      // ones current when authorization is set up.
      BasicAuthentication basicCred = HandlerExtensions.New_UsernamePasswordAuthentication(initParams.AuthUsernameFn(), initParams.AuthPasswordFn());
      // The second credential argument is always None here; only the user name and password pair
      // is registered.
      await client.ConfigureAuthorization(webhookId, basicCred, FSharpOption<BasicAuthentication>.None, ct);
    }

    /// <summary>
    /// Converts a SharePoint gateway push configuration into the corresponding trigger data representation.
    /// </summary>
    /// <param name="config">The SharePoint gateway push configuration to convert. Cannot be null.</param>
    /// <returns>A GatewayPushTriggerData instance representing the equivalent SharePoint trigger data.</returns>
    public override GatewayPushTriggerData 
      ConvertConfigTyped(SharePointGatewayPushConfiguration config) {
      FSharpOption<string> siteUrl = config.siteUrl;
      // The configuration's partition fields hold the document library, and they become the
      // trigger's list id and list name.
      FSharpOption<string> documentLibraryId = config.partitionId;
      FSharpOption<string> documentLibraryName = config.partitionName;
      FSharpOption<string> folderPath = config.watchFolder;
      bool includeSubfolders = config.filter.includeSubfolders;
      FSharpOption<string[]> extensions = config.filter.fileExtensions.EnabledValue;
      // A filter that yields no value becomes an empty extension array, which gives the same
      // trigger data shape as MapFromDtoTyped.
      string[] stringArray = (extensions == null ? Array.Empty<string>() : extensions.Value);
      return GatewayPushTriggerData.NewSharePoint(
        new SharePointPushTriggerData(siteUrl, documentLibraryId, documentLibraryName, folderPath, includeSubfolders, stringArray));
    }
    
    /// <summary>
    /// Builds a synchronized SharePoint gateway push configuration using the provided trigger, configuration, and gateway
    /// reference.
    /// </summary>
    /// <remarks>This method takes the SharePoint trigger data, site URL, partition, watch folder and
    /// filter from the trigger, and the identifier, notes and document version from the existing configuration.
    /// If the provided trigger data is not for SharePoint, an exception is thrown.</remarks>
    /// <param name="trigger">The gateway push trigger defining SharePoint-specific trigger data and metadata. Must not be null.</param>
    /// <param name="config">The existing SharePoint gateway push configuration to synchronize and update. Must not be null.</param>
    /// <param name="gatewayRef">A reference to the gateway that will receive push events.</param>
    /// <returns>A new SharePointGatewayPushConfiguration instance that reflects the synchronized state based on the provided
    /// trigger, configuration, and gateway reference.</returns>
    /// <exception cref="Exception">Thrown if the provided trigger data is not associated with a SharePoint configuration.</exception>
    public override GatewayPushConfiguration
      BuildSyncedConfigTyped(GatewayPushTrigger trigger, SharePointGatewayPushConfiguration config, GatewayReference gatewayRef) {
      GatewayPushTriggerData triggerData = trigger.triggerData;
      if (triggerData is GatewayPushTriggerData.SharePoint) {
        GatewayPushTriggerData.SharePoint sharePoint = (GatewayPushTriggerData.SharePoint) triggerData;
        SharePointPushTriggerData data = sharePoint.item;
        // The id, the notes and, further down, the document version come from the stored
        // configuration; every other field is rebuilt from the trigger and the gateway reference.
        CompositeTriggerSourceId id = config.id;
        TriggerSwitch triggerSwitch;
        // The trigger's isEnabled flag decides the switch, so the existing configuration's switch
        // is not carried over.
        if (trigger.isEnabled)
          triggerSwitch = TriggerSwitch.Enabled;
        else
          triggerSwitch = TriggerSwitch.Disabled;
        FSharpOption<string> notes = config.notes;
        bool includeSubfolders = data.includeSubfolders;
        // The array must not be null, because its Length is read on the next lines. The mapping
        // methods above always supply an array.
        string[] item = data.extensions;
        // The extension filter is enabled only when at least one extension is given. For example,
        // an empty array is stored with the filter off, and a list like ".docx" turns it on.
        return new SharePointGatewayPushConfiguration(id, triggerSwitch, notes, new SharePointGatewayPushFilter(
            includeSubfolders,
            new FilterStringArrayValue(item, item.Length > 0)
            ),
            config.documentVersion, gatewayRef, data.siteUrl, data.listId, data.listName, data.folderPath);
      }
      // This exception is reached only when the trigger data is not the SharePoint case.
      throw new Exception("Mismatched trigger data for SharePointPushHandler");
    }
  }
}
