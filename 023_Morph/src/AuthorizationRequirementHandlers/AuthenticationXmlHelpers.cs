/*
 * Lets F# code turn space authentication entries into XML and collect the resulting elements under
 * one list element. AuthenticationToXml serializes an entry with the cryptor it captured.
 * AuthListAppender adds each element it receives to its captured list, so the output of the first
 * can be passed to the second.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.Server.FSLogic;
using System;
using System.Xml.Linq;

namespace AuthorizationRequirementHandlers {
  internal static class AuthenticationXmlHelpers {
    [System.Serializable]
    internal sealed class AuthListAppender : FSharpFunc<XElement, Unit> {
      public XElement configuredAuthList;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal AuthListAppender(XElement configuredAuthList) {
        this.configuredAuthList = configuredAuthList;
      }

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override Unit Invoke(XElement element) {
        this.configuredAuthList.Add(element);
        // F# represents its unit value as null, so returning null is how a unit-returning function
        // completes.
        return null;
      }
    }

    [System.Serializable]
    internal sealed class AuthenticationToXml : FSharpFunc<Morph.Server.FSLogic.Models.Spaces.SpaceAuthentication, XElement> {
      public ICryptor cryptor;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal AuthenticationToXml(ICryptor cryptor) {
        this.cryptor = cryptor;
      }

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override XElement Invoke(Morph.Server.FSLogic.Models.Spaces.SpaceAuthentication c) {
        return c.ToXml(this.cryptor);
      }
    }
  }
}
