/*
 * Turns a web-response trigger condition into the strategy that polls for that kind of change. The
 * single build method switches on the union case tag, casts to the matching case and passes that
 * case's fields to a strategy constructor. Both body cases share the full-body strategy and differ
 * only in the ChangeType they pass. The JSON and XML cases forward their path, change and
 * missing-value settings unchanged.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Xml.XPath;
using IcedTasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
  public static class StrategyBuilder
  {
    /// <summary>
    /// Returns a new strategy object on every call; nothing is cached or shared between conditions.
    /// </summary>
    public static WebResponseChangedStrategy build(WebResponseTriggerCondition condition)
    {
      switch (condition.Tag)
      {
        case WebResponseTriggerCondition.Tags.StatusCodeChanged:
          return new WebResponseChangedStatusCodeStrategy(((WebResponseTriggerCondition.StatusCodeChanged) condition).item);
        case WebResponseTriggerCondition.Tags.HeaderChanged:
          return new WebResponseChangedHeadersStrategy(((WebResponseTriggerCondition.HeaderChanged) condition)._headerName, ((WebResponseTriggerCondition.HeaderChanged) condition)._missingBehavior);
        // A plain body change has no options, so it always watches for any different body.
        case WebResponseTriggerCondition.Tags.BodyChanged:
          return new WebResponseChangedFullBodyStrategy(ChangeType.ToDifferent);
        // BodyStatusChanged reuses the full-body strategy: an inner condition tag of 1 selects
        // ToSome, and every other tag selects ToNone.
        case WebResponseTriggerCondition.Tags.BodyStatusChanged:
          return new WebResponseChangedFullBodyStrategy(((WebResponseTriggerCondition.BodyStatusChanged) condition)._condition.Tag == 1 ? ChangeType.ToSome : ChangeType.ToNone);
        case WebResponseTriggerCondition.Tags.JsonPathChanged:
          return new WebResponseChangedJsonBodyStrategy(((WebResponseTriggerCondition.JsonPathChanged) condition)._path, ((WebResponseTriggerCondition.JsonPathChanged) condition)._change, ((WebResponseTriggerCondition.JsonPathChanged) condition)._missingBehavior);
        case WebResponseTriggerCondition.Tags.XmlPathChanged:
          return new WebResponseChangedXmlBodyStrategy(((WebResponseTriggerCondition.XmlPathChanged) condition)._path, ((WebResponseTriggerCondition.XmlPathChanged) condition)._change, ((WebResponseTriggerCondition.XmlPathChanged) condition)._missingBehavior);
        case WebResponseTriggerCondition.Tags.TextPresence:
          return new WebResponseChangedTextStrategy(((WebResponseTriggerCondition.TextPresence) condition)._text, ((WebResponseTriggerCondition.TextPresence) condition)._condition);
        // Every tag not matched above is cast to RequestStatus, so a new union case needs its own
        // branch here.
        default:
          return new WebResponseChangedStatusStrategy(((WebResponseTriggerCondition.RequestStatus) condition)._condition);
      }
    }
  }
}
