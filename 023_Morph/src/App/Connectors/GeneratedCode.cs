/*
 * Supplies three pieces of connector setup: a label and name for each initiator authentication
 * kind, MorphErrorSerializer limits together with F# function objects that turn a MorphError into
 * XML and append elements to a parent, and the epoch, shard and bit widths for
 * EventIdSequenceGenerator. The two static constructors write process-wide static fields. Each
 * runs before its own class is first touched, so reading a marker field is enough to apply its
 * settings.
 */
using System;
using Microsoft.FSharp.Core;

using Microsoft.FSharp.Collections;

using Microsoft.FSharp.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.ActionsJournal;

namespace App.Connectors
{
    internal static class InitiatorLabels
    {
        /// <summary>
        /// Checks the union cases one after another and returns the first match as (label, name).
        /// For example, a UserPassword case whose user name is "ana" gives ("UserPassword", "ana").
        /// GetWebhookToken and System carry an empty name. Only the cases tested here get their own
        /// label.
        /// </summary>
        internal static Tuple<string, string> GetInitiatorIdentity(
          Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication,
          Morph.Server.FSLogic.Models.UserPermissions.IUserIdentity userIdentity)
        {
            Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication1 = initiatorAuthentication;
            if (initiatorAuthentication1.IsUserPassword)
                return new Tuple<string, string>("UserPassword", ((Morph.Server.FSLogic.Models.InitiatorAuthentication.UserPassword)initiatorAuthentication)._userName);
            Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication2 = initiatorAuthentication;
            if (initiatorAuthentication2.IsSpacePassword)
                return new Tuple<string, string>("SpacePassword", ((Morph.Server.FSLogic.Models.InitiatorAuthentication.SpacePassword)initiatorAuthentication)._spaceName);
            Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication3 = initiatorAuthentication;
            if (initiatorAuthentication3.IsWindowsIdentity)
                return new Tuple<string, string>("WindowsIdentity", ((Morph.Server.FSLogic.Models.InitiatorAuthentication.WindowsIdentity)initiatorAuthentication)._windowsIdentity);
            Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication4 = initiatorAuthentication;
            if (initiatorAuthentication4.IsGetWebhookToken)
                return new Tuple<string, string>("GetWebhookToken", string.Empty);
            Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication5 = initiatorAuthentication;
            if (initiatorAuthentication5.IsApiServerKey)
                return new Tuple<string, string>("ApiServerKey", ((Morph.Server.FSLogic.Models.InitiatorAuthentication.ApiServerKey)initiatorAuthentication)._apiServerCredentialName);
            Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication6 = initiatorAuthentication;
            if (initiatorAuthentication6.IsApiKey)
                return new Tuple<string, string>("ApiKey", ((Morph.Server.FSLogic.Models.InitiatorAuthentication.ApiKey)initiatorAuthentication)._apiKeyName);
            Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication7 = initiatorAuthentication;
            if (initiatorAuthentication7.IsSystem)
                return new Tuple<string, string>("System", string.Empty);
            Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication8 = initiatorAuthentication;
            if (initiatorAuthentication8.IsExternalIdentity)
                return new Tuple<string, string>("ExtIdt", ((Morph.Server.FSLogic.Models.InitiatorAuthentication.ExternalIdentity)initiatorAuthentication)._fqn);
            Morph.Server.FSLogic.Models.InitiatorAuthentication initiatorAuthentication9 = initiatorAuthentication;
            // RescueLogin and ExternalIdentity both report their _fqn, under the short labels
            // "RscLogin" and "ExtIdt". Any case not matched by an earlier test falls through to
            // ("Anonymous", "").
            return initiatorAuthentication9.IsRescueLogin ? new Tuple<string, string>("RscLogin", ((Morph.Server.FSLogic.Models.InitiatorAuthentication.RescueLogin)initiatorAuthentication)._fqn) : new Tuple<string, string>("Anonymous", string.Empty);
        }
    }
}

namespace App.Connectors
{
  internal static class ErrorSerializationSetup
  {
    /// <summary>
    /// Reading this field triggers the static constructor below, so the serializer limits are set
    /// before any error is converted.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int InitializationMarker;

    /// <summary>
    /// These are static fields, so the values apply to every caller in the process: at most 5
    /// errors per collection, and message and location texts of up to 1000 characters each.
    /// </summary>
    static ErrorSerializationSetup()
    {
      MorphErrorSerializer.MAX_ERRORS_PER_COLLECTION = 5;
      MorphErrorSerializer.MAX_MESSAGE_LEN = 1000;
      MorphErrorSerializer.MAX_LOCATION_LEN = 1000;
    }

    [Serializable]
    internal sealed class MorphErrorToXmlConverter : FSharpFunc<MorphError, XElement>
    {
      internal static readonly MorphErrorToXmlConverter Instance = new MorphErrorToXmlConverter();

      [DebuggerNonUserCode]
      internal MorphErrorToXmlConverter()
      {
      }

      /// <summary>
      /// Builds an Error element with a Message child and a Location child. Both texts are first
      /// shortened with an ellipsis to the serializer limits. A null location, or a null
      /// description, becomes an empty string before it is shortened, so the Location child is
      /// still added.
      /// </summary>
      public override XElement Invoke(MorphError e)
      {
        string message = e.message;
        string abbreviatedMessage = StringUtil.AbbreviateWithEllipsis(message, MorphErrorSerializer.MAX_MESSAGE_LEN);
        string locationDescription;
        if (e.location != null && e.location.Description != null)
          locationDescription = e.location.Description;
        else
          locationDescription = string.Empty;
        string locationElementName = "Location";
        string abbreviatedLocation = StringUtil.AbbreviateWithEllipsis(locationDescription, MorphErrorSerializer.MAX_LOCATION_LEN);
        // Message is added to the new Error element first, and Location is then added to that
        // result. This fixes the order of the children.
        XElement errorWithMessage = Helper.xadd_sanitization_replace("Message", abbreviatedMessage, new XElement(XName.Get("Error")));
        return Helper.xadd_sanitization_replace(locationElementName, abbreviatedLocation, errorWithMessage);
      }
    }

    /// <summary>
    /// F# closure that captures a parent element and adds each element it is invoked with as that
    /// parent's child.
    /// </summary>
    [Serializable]
    internal sealed class XElementAppender : FSharpFunc<XElement, Unit>
    {
      public XElement xpar;

      [DebuggerNonUserCode]
      internal XElementAppender(XElement xpar)
      {
        this.xpar = xpar;
      }

      public override Unit Invoke(XElement x)
      {
        this.xpar.Add(x);
        // F# represents the unit value as null.
        return null;
      }
    }
  }
}

namespace App.Connectors
{
  internal static class EventIdSettings
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int GeneratorInitState;

    /// <summary>
    /// Sets the starting ticks, shard 1, and the bit widths. Six shard bits give shard ids 0 to 63,
    /// so shard 1 fits. Thirteen auto-increment bits give counter values 0 to 8191.
    /// </summary>
    static EventIdSettings()
    {
      long ticks = new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
      EventIdSequenceGenerator.epochStart = ticks;
      EventIdSequenceGenerator.shardId = 1L;
      EventIdSequenceGenerator.shardBits = 6;
      EventIdSequenceGenerator.eventAutoIncBits = 13;
    }
  }
}
