namespace Morph.Server.FSLogic.Models.ServerSettings;

using System;
using Microsoft.FSharp.Core;


/// <summary>
/// A class that encapsulates a single custom home page link that can be displayed on the Morph WebAdmin homepage.
/// </summary>
[Serializable]
public sealed partial class HomePageLink : ICloneable
{
    // ReSharper disable InconsistentNaming

    internal string url;

    /// <summary>
    /// This is the visible label for the link in url.
    /// </summary>
    internal string text;

    // ReSharper restore InconsistentNaming
}
