using System.Collections.Generic;
using System.Net;
using Microsoft.Extensions.Primitives;
using Morph.Server.FSLogic.Models;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Evaluates client details based on available information, such as headers, requested IP or another infor
/// </summary>
public interface IClientDetailsEvaluator
{
    /// <summary>
    /// Evaluates client details based on available information, such as headers, requested IP or another infor
    /// </summary>
    /// <param name="intiatorType"></param>
    /// <param name="headers"></param>
    /// <param name="remoteIpAddress"></param>
    /// <param name="isLocalRequest"></param>
    ClientDetails Evaluate(InitiatorType intiatorType, IDictionary<string, StringValues> headers, IPAddress remoteIpAddress, bool isLocalRequest);
}
