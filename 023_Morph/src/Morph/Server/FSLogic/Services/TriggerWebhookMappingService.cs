/*
 * Keeps the dependencies used for webhook mapping: the spaces service, the space tasks service and
 * the global webhook registry. They are internal fields with no initializer, so each stays null
 * until it is assigned.
 */
using System;
using System.Collections.Concurrent;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.TaskXml;
using Morph.Server.FSLogic.Utils.Common;
using Morph.Server.FSLogic.Utils.Diagnostics.Metrics;


namespace Morph.Server.FSLogic.Services;

/// <summary>
/// Global mapping webhook inbox resource => tenant, space, task
/// </summary>
[Serializable]
public partial class TriggerWebhookMappingService : ITriggerWebhookMappingService
{
    // ReSharper disable InconsistentNaming
    internal ISpacesService spacesService;
    internal ISpaceTasksService spaceTasksService;
    internal IGlobalWebhookRegistry globalRegistry;
    // ReSharper restore InconsistentNaming
}
