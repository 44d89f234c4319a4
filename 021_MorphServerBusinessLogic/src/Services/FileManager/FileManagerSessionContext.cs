using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileManager;

using System;

/// <summary>
/// Wrapper class to bundle up required objects while creating a file manager session
/// </summary>
public class FileManagerSessionContext
{
    /// <summary>
    /// The context server space
    /// </summary>
    public IServerSpace Space { get; }

    /// <summary>
    /// The key identifing the session
    /// </summary>
    public FileManagerSessionKey SessionKey { get; }

    /// <summary>
    /// Location descriptor that identifies which location to open; null means the connector-based location defined by SessionKey.
    /// </summary>
    public FileManagerLocationDescriptor? LocationDescriptor { get; }

    /// <summary>
    /// Default constructor injecting all required <see cref="FileManagerSessionContext"/> instance members
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public FileManagerSessionContext(IServerSpace space, FileManagerSessionKey sessionKey)
        : this(space, sessionKey, null)
    {
    }

    /// <summary>
    /// Full constructor accepting an explicit location descriptor (e.g. public folder).
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public FileManagerSessionContext(IServerSpace space, FileManagerSessionKey sessionKey, FileManagerLocationDescriptor? locationDescriptor)
    {
        if (space == null)
            throw new ArgumentNullException(nameof(space));

        if (sessionKey == null)
            throw new ArgumentNullException(nameof(sessionKey));

        Space = space;
        SessionKey = sessionKey;
        LocationDescriptor = locationDescriptor;
    }
}
