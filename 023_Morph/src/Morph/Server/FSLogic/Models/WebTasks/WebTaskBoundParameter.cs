using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A project parameter of a web task with the value bound to it for one run: the job parameters of the run
    /// are made from these, name and value unchanged.
    /// </summary>
    [Serializable]
    public sealed class WebTaskBoundParameter
    {
        // ReSharper disable InconsistentNaming
        internal string parameterName;
        internal string parameterValue;
        // ReSharper restore InconsistentNaming

        public WebTaskBoundParameter(string parameterName, string parameterValue)
        {
            this.parameterName = parameterName;
            this.parameterValue = parameterValue;
        }
    }

    /// <summary>
    /// A parameter as a web user submitted it through the gateway's web form: its name and its value as text.
    /// </summary>
    [Serializable]
    public sealed class GatewayWebTaskSubmittedParameter
    {
        // ReSharper disable InconsistentNaming
        internal string name;
        internal string value;
        // ReSharper restore InconsistentNaming

        public GatewayWebTaskSubmittedParameter(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
