/// <summary>Where the file request dialog takes its location from (RequestFile; ActionIcons.GetLocationTypeForSource).</summary>
internal enum LocationSource
{
    /// <summary>The folders of this machine (an actual device location).</summary>
    LocalFolders,

    /// <summary>A location of a data connector.</summary>
    DataConnector,

    /// <summary>A location on the linked server.</summary>
    Server
}

/// <summary>Where the location dialog takes its location from (LocationWindow; ActionIcons.GetLocationTypeForKind).</summary>
internal enum LocationSourceKind
{
    /// <summary>The folders of this machine (an actual device location).</summary>
    LocalFolders,

    /// <summary>A location of a data connector.</summary>
    Local,

    /// <summary>A location on the linked server.</summary>
    Remote
}
