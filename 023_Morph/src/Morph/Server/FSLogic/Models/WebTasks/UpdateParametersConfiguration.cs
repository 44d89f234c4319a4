using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A parameter of a web task's project bound by its name to where its value comes from, as an update asks for
    /// it (the project's parameter itself is found when the parameters are composed).
    /// </summary>
    [Serializable]
    public sealed class ConfigureParameterBinding
    {
        public ConfigureParameterBinding(string parameterName, WebTaskParameterBindingSource bindingSource)
        {
            this.ParameterName = parameterName;
            this.BindingSource = bindingSource;
        }

        public string ParameterName { get; }

        public WebTaskParameterBindingSource BindingSource { get; }
    }

    /// <summary>
    /// The parameters of a web task as an update asks for them: the project they are read from (none: not given),
    /// whether their default values are shown, and their bindings.
    /// </summary>
    [Serializable]
    public sealed class UpdateParametersConfiguration
    {
        public UpdateParametersConfiguration(FSharpOption<string> projectPath, bool showDefaultParameterValues, ConfigureParameterBinding[] parametersBindings)
        {
            this.ProjectPath = projectPath;
            this.ShowDefaultParameterValues = showDefaultParameterValues;
            this.ParametersBindings = parametersBindings ?? Array.Empty<ConfigureParameterBinding>();
        }

        public FSharpOption<string> ProjectPath { get; }

        public bool ShowDefaultParameterValues { get; }

        public ConfigureParameterBinding[] ParametersBindings { get; }
    }
}
