using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Newtonsoft.Json.Linq;

namespace Morph.Server.FSLogic.Triggers.Executors.WebResponseChangedPoller
{
    // What each strategy keeps between polls and when it fires: it reads its value off the response
    // (null when the request got no response), compares it with the value kept from the last poll
    // (Helpers.evaluate: a first poll never fires) and answers FireAndSave, SaveOnly, Ignore or Error.

    public abstract partial class WebResponseChangedStrategy
    {
        /// <summary>
        /// Fires when the value changed from the last one and <paramref name="fires"/> holds for it.
        /// </summary>
        internal static EvaluationResult FireWhenChanged(FSharpOption<string> lastResult, string value, bool fires) =>
            Helpers.evaluate(lastResult, value) && fires ? EvaluationResult.NewFireAndSave(value) : EvaluationResult.NewSaveOnly(value);

        /// <summary>
        /// A change to no value (the empty hash), to some value, or to any other value.
        /// </summary>
        internal static EvaluationResult FireOnChange(FSharpOption<string> lastResult, string value, ChangeType changeType)
        {
            var isNone = value == Helpers.hashOfNone;
            var fires = changeType.IsToNone ? isNone : changeType.IsToSome ? !isNone && lastResult != null && lastResult.Value == Helpers.hashOfNone : true;
            return FireWhenChanged(lastResult, value, fires);
        }

        internal static string Hash(string text) =>
            string.IsNullOrEmpty(text) ? Helpers.hashOfNone : Convert.ToBase64String(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text)));
    }

    public partial class WebResponseChangedStatusStrategy
    {
        public WebResponseChangedStatusStrategy(ResponseStatus condition)
        {
            this.condition = condition;
        }

        public override Task<EvaluationResult> EvaluateAsync(FSharpOption<string> lastResult, HttpResponseMessage httpResponse, CancellationToken cancellationToken)
        {
            var value = httpResponse == null ? ResponseStatus.NoResponse : ResponseStatus.AnyResponse;
            return Task.FromResult(FireWhenChanged(lastResult, value.IsNoResponse ? "NoResponse" : "AnyResponse", value.Equals(this.condition)));
        }
    }

    public partial class WebResponseChangedStatusCodeStrategy
    {
        public WebResponseChangedStatusCodeStrategy(FSharpMap<WebResponseHttpCodeGroup, TriggerAction> actionMap)
        {
            this.actionMap = actionMap;
        }

        /// <summary>
        /// The status code is kept; a code whose group action is Ignore leaves the kept one as it is. A group the map
        /// leaves out fires, as the API reads it (Fire).
        /// </summary>
        public override Task<EvaluationResult> EvaluateAsync(FSharpOption<string> lastResult, HttpResponseMessage httpResponse, CancellationToken cancellationToken)
        {
            if (httpResponse == null)
            {
                return Task.FromResult(EvaluationResult.NewError("The request got no response"));
            }

            var action = this.getAction(httpResponse.StatusCode);
            if (action != null && action.Value.IsIgnore)
            {
                return Task.FromResult(EvaluationResult.Ignore);
            }

            return Task.FromResult(FireWhenChanged(lastResult, ((int)httpResponse.StatusCode).ToString(), action == null || action.Value.IsFire));
        }
    }

    public partial class WebResponseChangedHeadersStrategy
    {
        public WebResponseChangedHeadersStrategy(string headerName, MissingBehavior missingBehavior)
        {
            this.headerName = headerName;
            this.missingBehavior = missingBehavior;
        }

        public override Task<EvaluationResult> EvaluateAsync(FSharpOption<string> lastResult, HttpResponseMessage httpResponse, CancellationToken cancellationToken)
        {
            var value = httpResponse == null ? null : this.getHeaderValue(httpResponse);
            if (value == null)
            {
                return Task.FromResult(this.missingBehavior.IsFail
                    ? EvaluationResult.NewError("The response has no header " + this.headerName)
                    : EvaluationResult.Ignore);
            }

            return Task.FromResult(FireWhenChanged(lastResult, value.Value, true));
        }
    }

    public partial class WebResponseChangedFullBodyStrategy
    {
        internal static int InitStage;

        public WebResponseChangedFullBodyStrategy(ChangeType changeType)
        {
            this.changeType = changeType;
        }

        public override async Task<EvaluationResult> EvaluateAsync(FSharpOption<string> lastResult, HttpResponseMessage httpResponse, CancellationToken cancellationToken)
        {
            if (httpResponse == null)
            {
                return EvaluationResult.NewError("The request got no response");
            }

            var body = await httpResponse.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            return FireOnChange(lastResult, Hash(body), this.changeType);
        }
    }

    public abstract partial class WebResponseChangedBodyPartStrategy
    {
        /// <summary>
        /// A part the path does not find counts as no value when the trigger waits for a change to none or to some
        /// (the value disappearing or appearing); else the missing behavior tells (fail, or ignore this poll).
        /// </summary>
        public override async Task<EvaluationResult> EvaluateAsync(FSharpOption<string> lastResult, HttpResponseMessage httpResponse, CancellationToken cancellationToken)
        {
            if (httpResponse == null)
            {
                return EvaluationResult.NewError("The request got no response");
            }

            var none = Helpers.hashOfNone;
            await using var stream = await httpResponse.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            var part = await this.TryExtractPartAsync(stream, cancellationToken).ConfigureAwait(false);
            if (part == null && this.changeType.IsToDifferent)
            {
                return this.missingBehavior.IsFail ? EvaluationResult.NewError("The response has no part at the path") : EvaluationResult.Ignore;
            }

            return FireOnChange(lastResult, part == null ? none : Hash(part.Value), this.changeType);
        }
    }

    public partial class WebResponseChangedJsonBodyStrategy
    {
        public WebResponseChangedJsonBodyStrategy(string jsonPath, ChangeType changeType, MissingBehavior missingBehavior)
        {
            this.jsonPath = jsonPath;
            this.changeType = changeType;
            this.missingBehavior = missingBehavior;
        }

        public override async Task<FSharpOption<string>> TryExtractPartAsync(Stream stream, CancellationToken cancellationToken)
        {
            using var reader = new StreamReader(stream);
            var token = JToken.Parse(await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false)).SelectToken(this.jsonPath);
            return token == null ? null : FSharpOption<string>.Some(token.ToString(Newtonsoft.Json.Formatting.None));
        }
    }

    public partial class WebResponseChangedXmlBodyStrategy
    {
        internal static int InitStage;

        public WebResponseChangedXmlBodyStrategy(string xPath, ChangeType changeType, MissingBehavior missingBehavior)
        {
            this.xPath = xPath;
            this.changeType = changeType;
            this.missingBehavior = missingBehavior;
        }

        public override Task<FSharpOption<string>> TryExtractPartAsync(Stream stream, CancellationToken cancellationToken)
        {
            using var reader = XmlReader.Create(stream, settings);
            var node = new XPathDocument(reader).CreateNavigator().SelectSingleNode(this.xPath);
            return Task.FromResult(node == null ? null : FSharpOption<string>.Some(node.OuterXml));
        }
    }

    public partial class WebResponseChangedTextStrategy
    {
        public WebResponseChangedTextStrategy(string text, TextPresence condition)
        {
            this.text = text;
            this.condition = condition;
        }

        public override async Task<EvaluationResult> EvaluateAsync(FSharpOption<string> lastResult, HttpResponseMessage httpResponse, CancellationToken cancellationToken)
        {
            if (httpResponse == null)
            {
                return EvaluationResult.NewError("The request got no response");
            }

            var body = await httpResponse.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            var presence = body.Contains(this.text, StringComparison.Ordinal) ? TextPresence.Present : TextPresence.NotPresent;
            return FireWhenChanged(lastResult, presence.IsPresent ? "Present" : "NotPresent", presence.Equals(this.condition));
        }
    }
}
