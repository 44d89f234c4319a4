/*
 * Builds shared static state for the web-response pollers once: the string Helpers.hashOfNone
 * returns, a one-byte buffer for the full-body strategy, and XML reader settings for the XML-path
 * strategy, setting each strategy's InitStage after its fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions;
using static Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller.Helpers;

namespace App.Connectors
{
  internal static class PollerSettings
  {
    internal static readonly string EmptyHash;
    internal static int Sequence;

    /// <summary>
    /// Runs before the first use of any PollerSettings member, so reading hashOfNone also sets up
    /// both strategies.
    /// </summary>
    static PollerSettings()
    {
      PollerSettings.EmptyHash = Convert.ToBase64String(ArrayModule.ZeroCreate<byte>(32));
      WebResponseChangedFullBodyStrategy.emptyCheckBuffer = ArrayModule.ZeroCreate<byte>(1);
      WebResponseChangedFullBodyStrategy.InitStage = 1;
      XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
      xmlReaderSettings.Async = true;
      // DTDs are rejected and no resolver is set, so external entities are not fetched.
      xmlReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
      xmlReaderSettings.XmlResolver = null;
      WebResponseChangedXmlBodyStrategy.settings = xmlReaderSettings;
      WebResponseChangedXmlBodyStrategy.InitStage = 3;
    }
  }
}
