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
            this.IncludeWorkflowErrors = includeWorkflowErrors;
            this.IncludeConfigurationErrors = includeConfigurationErrors;
            this.Format = format;
        }

        public bool IncludeWorkflowErrors { get; }

        public bool IncludeConfigurationErrors { get; }

        public ErrorResponseFormat Format { get; }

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
