using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;

namespace Morph.Engine
{
    public sealed partial class EvaluationContext
    {
        /// <summary>
        /// The connector the action names, as the one of its two connector types it is (looked up like
        /// <see cref="GetConnector{T}"/>); throws when the action names none or it can't be found.
        /// </summary>
        public FSharpChoice<T1, T2> RequireConnector<T1, T2>(IActionWithDataConnector<T1, T2> action)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
        {
            FSharpChoice<T1, T2> connector = action.DataConnectorDefinition.GetDataConnectorForActionType(action, ConfigValue.SharedConnectorSet, ModelValue.Project.DataConnectors, ModelValue.Parameters);
            if (connector == null)
            {
                throw new Exception("The data connector \"" + action.DataConnectorDefinition.Name + "\" was not found.");
            }
            return connector;
        }

        /// <summary>
        /// The connector the action names, as the one of its three connector types it is; throws when
        /// the action names none or it can't be found.
        /// </summary>
        public FSharpChoice<T1, T2, T3> RequireConnector<T1, T2, T3>(IActionWithDataConnector<T1, T2, T3> action)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
            where T3 : DataConnectorBase
        {
            FSharpChoice<T1, T2, T3> connector = action.DataConnectorDefinition.GetDataConnectorForActionType(action, ConfigValue.SharedConnectorSet, ModelValue.Project.DataConnectors, ModelValue.Parameters);
            if (connector == null)
            {
                throw new Exception("The data connector \"" + action.DataConnectorDefinition.Name + "\" was not found.");
            }
            return connector;
        }
    }
}
