/*
 * Declares how a request's initiator type is worked out from a header dictionary with StringValues
 * entries.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface IRequestInitiatorTypeEvaluator
{
    InitiatorType Evaluate(IDictionary<string, StringValues> headers);
}
