using System;
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.FSLogic.Utils;
using Morph.Server.FSLogic.Utils.Common;


namespace Morph.Server.FSLogic.Models.Triggers;

/// <summary>
/// Base class for webhook gateway push filters.
/// </summary>
[Serializable]
public abstract class GatewayPushFilterBase
{
    /// <summary>
    /// Determines whether this object is the same as another one.
    /// </summary>
    /// <param name="another">A filter to compare.</param>
    /// <returns>true, if this object is the same as another one, false otherwise.</returns>
    public abstract bool IsTheSameAs(GatewayPushFilterBase another);

    /// <summary>
    /// A property that is needed to write a file with file watcher. Type of a filter.
    /// </summary>
    public abstract string FilterType { get; }
}
