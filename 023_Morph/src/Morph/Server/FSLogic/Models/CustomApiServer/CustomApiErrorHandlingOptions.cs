using System;
using System.Collections;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// What the custom API server tells a client when a request fails: whether workflow errors and
    /// configuration errors are given in detail, and the body format of the error response.
    /// </summary>
    [Serializable]
    public sealed class CustomApiErrorHandlingOptions : IEquatable<CustomApiErrorHandlingOptions>, IStructuralEquatable
    {
        public CustomApiErrorHandlingOptions(bool includeWorkflowErrors, bool includeConfigurationErrors, ErrorResponseFormat format)
        {
            this.includeWorkflowErrors = includeWorkflowErrors;
            this.includeConfigurationErrors = includeConfigurationErrors;
            this.format = format;
        }

        internal readonly bool includeWorkflowErrors;
        internal readonly bool includeConfigurationErrors;
        internal readonly ErrorResponseFormat format;

        public bool IncludeWorkflowErrors => includeWorkflowErrors;

        public bool IncludeConfigurationErrors => includeConfigurationErrors;

        public ErrorResponseFormat Format => format;

        public bool Equals(CustomApiErrorHandlingOptions other) =>
            other is not null
            && other.IncludeWorkflowErrors == this.IncludeWorkflowErrors
            && other.IncludeConfigurationErrors == this.IncludeConfigurationErrors
            && Equals(other.Format, this.Format);

        public override bool Equals(object obj) => this.Equals(obj as CustomApiErrorHandlingOptions);

        public bool Equals(object obj, IEqualityComparer comparer) => this.Equals(obj as CustomApiErrorHandlingOptions);

        public override int GetHashCode() => HashCode.Combine(this.IncludeWorkflowErrors, this.IncludeConfigurationErrors, this.Format);

        public int GetHashCode(IEqualityComparer comparer) => this.GetHashCode();
    }
}
