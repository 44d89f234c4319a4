/*
 * Wraps ServerSpaceAccessConfigReader.InternalFromXml as an F# function value with the space name
 * captured, so each configured authentication XML element can be mapped to a SpaceAuthentication
 * for that space.
 */
using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Spaces;

namespace App.Connectors;

internal static class SpaceAuthenticationHelpers
{
    [Serializable]
    internal sealed class SpaceAuthenticationParser : FSharpFunc<XElement, SpaceAuthentication>
    {
        public ServerSpaceAccessConfigReader @this;
        public string spaceName;

        public override SpaceAuthentication Invoke(XElement configuredAuth) =>
            @this.InternalFromXml(spaceName, configuredAuth);
    }
}
