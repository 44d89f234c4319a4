using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// A workflow parameter value taken from an incoming request, with the request part it came from.
    /// </summary>
    [Serializable]
    public sealed class ApiHandlerBoundParameter
    {
        public ApiHandlerBoundParameter(string ParameterName, string ParameterValue, ParameterBindingSource ParameterBindingSource)
        {
            this.ParameterName = ParameterName;
            this.ParameterValue = ParameterValue;
            this.BindingSource = ParameterBindingSource;
        }

        public string ParameterName { get; }

        public string ParameterValue { get; }

        public ParameterBindingSource BindingSource { get; }
    }

    /// <summary>
    /// The parameters a route match captured from the URL path, in the order of the route's groups.
    /// </summary>
    [Serializable]
    public sealed class CustomRouteMatchedParameters
    {
        public CustomRouteMatchedParameters(IEnumerable<ApiHandlerBoundParameter> parametersMatch)
        {
            this.ParametersMatch = (parametersMatch ?? throw new ArgumentNullException(nameof(parametersMatch))).ToArray();
        }

        public IReadOnlyList<ApiHandlerBoundParameter> ParametersMatch { get; }
    }

    /// <summary>
    /// The parameters bound for one request, in the order they were added; they are handed to the
    /// workflow as job parameters in that order.
    /// </summary>
    [Serializable]
    public sealed class ApiHandlerBoundParametersCollection
    {
        private readonly List<ApiHandlerBoundParameter> _items = new List<ApiHandlerBoundParameter>();

        public ApiHandlerBoundParameter[] Items => this._items.ToArray();

        public void AddMany(IEnumerable<ApiHandlerBoundParameter> parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            this._items.AddRange(parameters);
        }

        public List<JobParameter> AsJobParameters() =>
            this._items.Select(x => new JobParameter(x.ParameterName, x.ParameterValue ?? string.Empty)).ToList();
    }
}
