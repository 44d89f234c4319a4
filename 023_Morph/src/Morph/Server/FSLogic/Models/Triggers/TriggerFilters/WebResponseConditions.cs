using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Triggers.TriggerFilters
{
    /// <summary>
    /// Whether the polled address answered (an F# union of cases without fields).
    /// </summary>
    [Serializable]
    public sealed class ResponseStatus : IEquatable<ResponseStatus>
    {
        public static class Tags
        {
            public const int AnyResponse = 0;
            public const int NoResponse = 1;
        }

        private ResponseStatus(int tag) { this.Tag = tag; }

        public int Tag { get; }

        public static ResponseStatus AnyResponse { get; } = new ResponseStatus(Tags.AnyResponse);

        public static ResponseStatus NoResponse { get; } = new ResponseStatus(Tags.NoResponse);

        public bool IsAnyResponse => Tag == Tags.AnyResponse;

        public bool IsNoResponse => Tag == Tags.NoResponse;

        public bool Equals(ResponseStatus other) => other is not null && other.Tag == Tag;

        public override bool Equals(object obj) => Equals(obj as ResponseStatus);

        public override int GetHashCode() => Tag;
    }

    /// <summary>
    /// Whether a text is in the response (an F# union of cases without fields).
    /// </summary>
    [Serializable]
    public sealed class TextPresence : IEquatable<TextPresence>
    {
        public static class Tags
        {
            public const int Present = 0;
            public const int NotPresent = 1;
        }

        private TextPresence(int tag) { this.Tag = tag; }

        public int Tag { get; }

        public static TextPresence Present { get; } = new TextPresence(Tags.Present);

        public static TextPresence NotPresent { get; } = new TextPresence(Tags.NotPresent);

        public bool IsPresent => Tag == Tags.Present;

        public bool IsNotPresent => Tag == Tags.NotPresent;

        public bool Equals(TextPresence other) => other is not null && other.Tag == Tag;

        public override bool Equals(object obj) => Equals(obj as TextPresence);

        public override int GetHashCode() => Tag;
    }

    /// <summary>
    /// The change of a value that fires: it disappears, it appears, or it changes (an F# union of cases without fields).
    /// </summary>
    [Serializable]
    public sealed class ChangeType : IEquatable<ChangeType>
    {
        public static class Tags
        {
            public const int ToNone = 0;
            public const int ToSome = 1;
            public const int ToDifferent = 2;
        }

        private ChangeType(int tag) { this.Tag = tag; }

        public int Tag { get; }

        public static ChangeType ToNone { get; } = new ChangeType(Tags.ToNone);

        public static ChangeType ToSome { get; } = new ChangeType(Tags.ToSome);

        public static ChangeType ToDifferent { get; } = new ChangeType(Tags.ToDifferent);

        public bool IsToNone => Tag == Tags.ToNone;

        public bool IsToSome => Tag == Tags.ToSome;

        public bool IsToDifferent => Tag == Tags.ToDifferent;

        public bool Equals(ChangeType other) => other is not null && other.Tag == Tag;

        public override bool Equals(object obj) => Equals(obj as ChangeType);

        public override int GetHashCode() => Tag;
    }

    /// <summary>
    /// A group of HTTP status codes (2xx, 4xx, 5xx), the key of a status code map (an F# union, compared by tag).
    /// </summary>
    [Serializable]
    public sealed class WebResponseHttpCodeGroup : IEquatable<WebResponseHttpCodeGroup>, IComparable<WebResponseHttpCodeGroup>, IComparable
    {
        public static class Tags
        {
            public const int Group200 = 0;
            public const int Group400 = 1;
            public const int Group500 = 2;
        }

        private WebResponseHttpCodeGroup(int tag) { this.Tag = tag; }

        public int Tag { get; }

        public static WebResponseHttpCodeGroup Group200 { get; } = new WebResponseHttpCodeGroup(Tags.Group200);

        public static WebResponseHttpCodeGroup Group400 { get; } = new WebResponseHttpCodeGroup(Tags.Group400);

        public static WebResponseHttpCodeGroup Group500 { get; } = new WebResponseHttpCodeGroup(Tags.Group500);

        public bool Equals(WebResponseHttpCodeGroup other) => other is not null && other.Tag == Tag;

        public override bool Equals(object obj) => Equals(obj as WebResponseHttpCodeGroup);

        public override int GetHashCode() => Tag;

        public int CompareTo(WebResponseHttpCodeGroup other) => other is null ? 1 : Tag.CompareTo(other.Tag);

        public int CompareTo(object obj) => CompareTo(obj as WebResponseHttpCodeGroup);
    }

    /// <summary>
    /// What in the response of a polled address fires the trigger (an F# union).
    /// </summary>
    [Serializable]
    public abstract class WebResponseTriggerCondition
    {
        public static class Tags
        {
            public const int RequestStatus = 0;
            public const int StatusCodeChanged = 1;
            public const int HeaderChanged = 2;
            public const int BodyChanged = 3;
            public const int BodyStatusChanged = 4;
            public const int JsonPathChanged = 5;
            public const int XmlPathChanged = 6;
            public const int TextPresence = 7;
        }

        private WebResponseTriggerCondition() { }

        public abstract int Tag { get; }

        public static WebResponseTriggerCondition NewRequestStatus(ResponseStatus condition) => new RequestStatus(condition);

        public static WebResponseTriggerCondition NewStatusCodeChanged(FSharpMap<WebResponseHttpCodeGroup, TriggerAction> item) => new StatusCodeChanged(item);

        public static WebResponseTriggerCondition NewHeaderChanged(string headerName, MissingBehavior missingBehavior) => new HeaderChanged(headerName, missingBehavior);

        public static WebResponseTriggerCondition BodyChanged { get; } = new _BodyChanged();

        public static WebResponseTriggerCondition NewBodyStatusChanged(BodyStatus condition) => new BodyStatusChanged(condition);

        public static WebResponseTriggerCondition NewJsonPathChanged(string path, ChangeType change, MissingBehavior missingBehavior) => new JsonPathChanged(path, change, missingBehavior);

        public static WebResponseTriggerCondition NewXmlPathChanged(string path, ChangeType change, MissingBehavior missingBehavior) => new XmlPathChanged(path, change, missingBehavior);

        public static WebResponseTriggerCondition NewTextPresence(string text, TriggerFilters.TextPresence condition) => new TextPresence(text, condition);

        [Serializable]
        public sealed class RequestStatus : WebResponseTriggerCondition
        {
            internal readonly ResponseStatus _condition;
            internal RequestStatus(ResponseStatus condition) { _condition = condition; }
            public override int Tag => Tags.RequestStatus;
            public ResponseStatus condition => _condition;
        }

        [Serializable]
        public sealed class StatusCodeChanged : WebResponseTriggerCondition
        {
            internal readonly FSharpMap<WebResponseHttpCodeGroup, TriggerAction> item;
            internal StatusCodeChanged(FSharpMap<WebResponseHttpCodeGroup, TriggerAction> item) { this.item = item; }
            public override int Tag => Tags.StatusCodeChanged;
            public FSharpMap<WebResponseHttpCodeGroup, TriggerAction> Item => item;
        }

        [Serializable]
        public sealed class HeaderChanged : WebResponseTriggerCondition
        {
            internal readonly string _headerName;
            internal readonly MissingBehavior _missingBehavior;
            internal HeaderChanged(string headerName, MissingBehavior missingBehavior) { _headerName = headerName; _missingBehavior = missingBehavior; }
            public override int Tag => Tags.HeaderChanged;
            public string headerName => _headerName;
            public MissingBehavior missingBehavior => _missingBehavior;
        }

        [Serializable]
        public sealed class _BodyChanged : WebResponseTriggerCondition
        {
            public override int Tag => Tags.BodyChanged;
        }

        [Serializable]
        public sealed class BodyStatusChanged : WebResponseTriggerCondition
        {
            internal readonly BodyStatus _condition;
            internal BodyStatusChanged(BodyStatus condition) { _condition = condition; }
            public override int Tag => Tags.BodyStatusChanged;
            public BodyStatus condition => _condition;
        }

        [Serializable]
        public sealed class JsonPathChanged : WebResponseTriggerCondition
        {
            internal readonly string _path;
            internal readonly ChangeType _change;
            internal readonly MissingBehavior _missingBehavior;
            internal JsonPathChanged(string path, ChangeType change, MissingBehavior missingBehavior) { _path = path; _change = change; _missingBehavior = missingBehavior; }
            public override int Tag => Tags.JsonPathChanged;
            public string path => _path;
            public ChangeType change => _change;
            public MissingBehavior missingBehavior => _missingBehavior;
        }

        [Serializable]
        public sealed class XmlPathChanged : WebResponseTriggerCondition
        {
            internal readonly string _path;
            internal readonly ChangeType _change;
            internal readonly MissingBehavior _missingBehavior;
            internal XmlPathChanged(string path, ChangeType change, MissingBehavior missingBehavior) { _path = path; _change = change; _missingBehavior = missingBehavior; }
            public override int Tag => Tags.XmlPathChanged;
            public string path => _path;
            public ChangeType change => _change;
            public MissingBehavior missingBehavior => _missingBehavior;
        }

        [Serializable]
        public sealed class TextPresence : WebResponseTriggerCondition
        {
            internal readonly string _text;
            internal readonly TriggerFilters.TextPresence _condition;
            internal TextPresence(string text, TriggerFilters.TextPresence condition) { _text = text; _condition = condition; }
            public override int Tag => Tags.TextPresence;
            public string text => _text;
            public TriggerFilters.TextPresence condition => _condition;
        }
    }

    /// <summary>
    /// The condition a web response poller fires on.
    /// </summary>
    [Serializable]
    public sealed class WebResponseChangedPollerFilter : PollerFilterBase
    {
        public WebResponseChangedPollerFilter(WebResponseTriggerCondition triggerCondition)
        {
            this.TriggerCondition = triggerCondition;
        }

        public WebResponseTriggerCondition TriggerCondition { get; }

        internal WebResponseTriggerCondition triggerCondition => this.TriggerCondition;

        public override string FilterType => "WebResponseChangedPollerFilter";

        public override bool IsTheSameAs(PollerFilterBase another) =>
            another is WebResponseChangedPollerFilter other && ReferenceEquals(other.TriggerCondition, this.TriggerCondition);
    }
}
