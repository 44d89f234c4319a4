using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Where a web task takes the value of a project parameter from: nowhere, the web user (its
    /// address, browser or e-mail), the user's own input with a default, or a constant.
    /// </summary>
    [Serializable]
    public abstract class WebTaskParameterBindingSource
    {
        public static class Tags
        {
            public const int NotProvided = 0;
            public const int WebUserIp = 1;
            public const int WebUserIpV6 = 2;
            public const int WebUserAgent = 3;
            public const int WebUserEmail = 4;
            public const int AssignedByUser = 5;
            public const int ConstantValue = 6;
            public const int UnknownSource = 7;
        }

        private WebTaskParameterBindingSource()
        {
        }

        public abstract int Tag { get; }

        public static WebTaskParameterBindingSource NotProvided { get; } = new Simple(Tags.NotProvided);
        public static WebTaskParameterBindingSource WebUserIp { get; } = new Simple(Tags.WebUserIp);
        public static WebTaskParameterBindingSource WebUserIpV6 { get; } = new Simple(Tags.WebUserIpV6);
        public static WebTaskParameterBindingSource WebUserAgent { get; } = new Simple(Tags.WebUserAgent);
        public static WebTaskParameterBindingSource WebUserEmail { get; } = new Simple(Tags.WebUserEmail);
        public static WebTaskParameterBindingSource NewAssignedByUser(string defaultValue) => new AssignedByUser(defaultValue);
        public static WebTaskParameterBindingSource NewConstantValue(string value) => new ConstantValue(value);

        public bool IsNotProvided => this.Tag == Tags.NotProvided;
        public bool IsWebUserIp => this.Tag == Tags.WebUserIp;
        public bool IsWebUserIpV6 => this.Tag == Tags.WebUserIpV6;
        public bool IsWebUserAgent => this.Tag == Tags.WebUserAgent;
        public bool IsWebUserEmail => this.Tag == Tags.WebUserEmail;
        public bool IsAssignedByUser => this.Tag == Tags.AssignedByUser;
        public bool IsConstantValue => this.Tag == Tags.ConstantValue;
        public bool IsUnknownSource => this.Tag == Tags.UnknownSource;

        [Serializable]
        private sealed class Simple : WebTaskParameterBindingSource
        {
            private readonly int tag;
            internal Simple(int tag) { this.tag = tag; }
            public override int Tag => this.tag;
        }

        // ReSharper disable InconsistentNaming
        [Serializable]
        public sealed class AssignedByUser : WebTaskParameterBindingSource
        {
            internal AssignedByUser(string defaultValue) { this.defaultValue = defaultValue; }
            public override int Tag => Tags.AssignedByUser;
            public string defaultValue { get; }
        }

        [Serializable]
        public sealed class ConstantValue : WebTaskParameterBindingSource
        {
            internal ConstantValue(string value) { this.value = value; }
            public override int Tag => Tags.ConstantValue;
            public string value { get; }
        }

        /// <summary>
        /// Matched by type only; no caller builds it.
        /// </summary>
        [Serializable]
        public sealed class UnknownSource : WebTaskParameterBindingSource
        {
            internal UnknownSource() { }
            public override int Tag => Tags.UnknownSource;
        }
        // ReSharper restore InconsistentNaming
    }

    /// <summary>
    /// A project parameter of a web task with the source of its value.
    /// </summary>
    [Serializable]
    public sealed class WebTaskParameterBinding
    {
        public WebTaskParameterBinding(MorphParameter parameter, WebTaskParameterBindingSource bindingSource)
        {
            this.Parameter = parameter;
            this.BindingSource = bindingSource;
        }

        public MorphParameter Parameter { get; }

        public WebTaskParameterBindingSource BindingSource { get; }
    }

    /// <summary>
    /// The parameters of a web task: their bindings, and whether their default values are shown.
    /// </summary>
    [Serializable]
    public sealed class WebTaskParametersConfiguration
    {
        public WebTaskParametersConfiguration(bool showDefaultParameterValues, WebTaskParameterBinding[] parametersBindings)
        {
            this.ShowDefaultParameterValues = showDefaultParameterValues;
            this.ParametersBindings = parametersBindings ?? Array.Empty<WebTaskParameterBinding>();
        }

        public bool ShowDefaultParameterValues { get; }

        public WebTaskParameterBinding[] ParametersBindings { get; }
    }
}
