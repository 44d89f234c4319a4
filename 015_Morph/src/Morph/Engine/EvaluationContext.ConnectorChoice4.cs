using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;

namespace Morph.Engine
{
    public sealed partial class EvaluationContext
    {
        /// <summary>
        /// The connector the action names, as the first of its four connector types it is; throws when
        /// the action names none, it can't be found or it is of none of the four types.
        /// </summary>
        public FSharpChoice<T1, T2, T3, T4> RequireConnector<T1, T2, T3, T4>(IActionWithDataConnector<T1, T2, T3, T4> action)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
            where T3 : DataConnectorBase
            where T4 : DataConnectorBase
        {
            DataConnectorBase connector = action.DataConnectorDefinition.GetDataConnector(ConfigValue.SharedConnectorSet, ModelValue.Project.DataConnectors, ModelValue.Parameters);
            switch (connector)
            {
                case null:
                    throw new Exception("The data connector \"" + action.DataConnectorDefinition.Name + "\" was not found.");
                case T1 first:
                    return FSharpChoice<T1, T2, T3, T4>.NewChoice1Of4(first);
                case T2 second:
                    return FSharpChoice<T1, T2, T3, T4>.NewChoice2Of4(second);
                case T3 third:
                    return FSharpChoice<T1, T2, T3, T4>.NewChoice3Of4(third);
                case T4 fourth:
                    return FSharpChoice<T1, T2, T3, T4>.NewChoice4Of4(fourth);
                default:
                    throw new Exception("The data connector \"" + connector.Name + "\" has type " + connector.GetType().Name + ", not " + typeof(T1).Name + ", " + typeof(T2).Name + ", " + typeof(T3).Name + " or " + typeof(T4).Name + ".");
            }
        }
    }
}
