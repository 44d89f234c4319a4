/*
 * List result holding shared connectors, the caller's effective permission names and whether a
 * write password is required; both lists start empty.
 */
using System.Collections.Generic;
using Morph.DataDrivers.RepositoryProviders.Model;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class SharedConnectorsGetListResponse
{
    public List<SharedConnector> Items { get; set; } = new List<SharedConnector>();

    public List<string> UserEffectivePermissions { get; set; } = new List<string>();

    public bool IsWritePasswordRequired { get; set; }
}
