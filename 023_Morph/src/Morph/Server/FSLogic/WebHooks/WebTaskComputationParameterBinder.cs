/*
 * Turns the parameter bindings of a web task into assigned parameters for a run. Each binding's
 * source tag decides where its value comes from: the user's submitted string, range or query
 * values, the account email, a named custom entry, or a stored constant.
 */
using System;
using System.Linq;
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Engine.RunSession;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;

namespace Morph.Server.FSLogic.WebHooks
{
    [Serializable]
    public class WebTaskComputationParameterBinder : IWebTaskComputationParameterBinder
    {
        public FSharpOption<AssignedParameter> Bind(WebTaskParameterBinding webTaskParameterBinding, GatewayUserIdentity gatewayUserIdentity, GatewayWebTaskSubmissionData submissionData)
        {
            var bindingSource = webTaskParameterBinding.bindingSource;
            var assigned = submissionData.submittedParameters;

            switch (bindingSource.Tag)
            {
                case WebTaskParameterBindingSource.Tags.WebUserSubmitsFromString:
                    // The three submitted-value cases differ only in which field of
                    // submittedParameters is passed along.
                    return ComparisonHelpers.WebTaskParameterBindingHelpers.WithSubmittedValue(webTaskParameterBinding, assigned.wildcards);
                case WebTaskParameterBindingSource.Tags.WebUserSubmitsFromRange:
                    return ComparisonHelpers.WebTaskParameterBindingHelpers.WithSubmittedValue(webTaskParameterBinding, assigned.range);
                case WebTaskParameterBindingSource.Tags.WebUserSubmitsFromQuery:
                    return ComparisonHelpers.WebTaskParameterBindingHelpers.WithSubmittedValue(webTaskParameterBinding, assigned.query);
                case WebTaskParameterBindingSource.Tags.BoundToWebUserAccount:
                    return ComparisonHelpers.WebTaskParameterBindingHelpers.WithFilledValue(webTaskParameterBinding, gatewayUserIdentity.email);
                case WebTaskParameterBindingSource.Tags.MapsCustomNameOnPropertyName:
                {
                    var customName = ((WebTaskParameterBindingSource.MapsCustomNameOnPropertyName)bindingSource).customName;
                    // Array.Find returns the first custom entry whose external name equals the
                    // mapped name, so a later duplicate name is ignored; when nothing matches it
                    // returns null.
                    var parameter = Array.Find(submissionData.custom, x => x.externalParameterName == customName);
                    if (parameter != null)
                    {
                        return ComparisonHelpers.WebTaskParameterBindingHelpers.WithFilledValue(webTaskParameterBinding, parameter.typedParameter);
                    }
                    // A binding mapped to a custom name that the user did not send is treated as
                    // an error, not skipped.
                    throw new Exception($"Parameter {webTaskParameterBinding.parameter.name} not specified by web-user");
                }
                case WebTaskParameterBindingSource.Tags.ConstantValue:
                {
                    var constantValue = (WebTaskParameterBindingSource.ConstantValue)bindingSource;
                    return ComparisonHelpers.WebTaskParameterBindingHelpers.WithFilledValue(webTaskParameterBinding, constantValue._value);
                }
                // An unrecognised tag gives null, which F# reads as None, so the caller drops this
                // binding.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Bindings that give None are filtered out and the rest are unwrapped. A missing custom
        /// parameter throws while ToArray runs, so that one failure stops the whole set from being
        /// built.
        /// </summary>
        public AssignedParameter[] ComposeAssignedParameters(WebTaskParametersConfiguration webTaskParametersConfiguration, GatewayUserIdentity gatewayUserIdentity, GatewayWebTaskSubmissionData submissionData)
        {
            return webTaskParametersConfiguration.bindings
                .Select(p => Bind(p, gatewayUserIdentity, submissionData))
                .Where(p => p != null)
                .Select(p => p.Value)
                .ToArray();
        }
    }
}
