namespace Morph.Server.FSLogic.Models.Spaces;

using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Exceptions;

/// <summary>
/// Represents information about an authentication method enabled on a space.
/// </summary>
[Serializable]
public abstract class SpaceAuthentication
{
    // ReSharper disable InconsistentNaming

    internal SpaceAccessRestriction spaceAccessRestriction;

    /// <summary>
    /// A disabled method keeps its settings but does not admit sign-in.
    /// </summary>
    internal bool enabled;

    /// <summary>
    /// This is the name of the concrete method type, as recorded with the method.
    /// </summary>
    internal string authenticationTypeName;

    // ReSharper restore InconsistentNaming

    /// <summary>
    /// Returns a clone of this object.
    /// </summary>
    /// <returns></returns>
    public abstract SpaceAuthentication Clone();

    /// <summary>
    /// Encodes this authentication method into an XML element.
    /// </summary>
    /// <param name="cryptor">A data protection handler</param>
    /// <returns>An XML element that represents this authentication method.</returns>
    public abstract XElement ToXml(ICryptor cryptor);
}
