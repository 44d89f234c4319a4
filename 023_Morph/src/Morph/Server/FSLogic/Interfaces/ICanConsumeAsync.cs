using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Represents a consumer that can handle/consume event of given type
/// </summary>
/// <typeparam name="T"></typeparam>
public interface ICanConsumeAsync<T> : IConsumer
{
    /// <summary>
    /// Handles event (message)
    /// </summary>
    /// <param name="value"></param>
    Task HandleAsync(T value);
    /// <summary>
    /// Handles exceptions raised during processing of the event
    /// </summary>
    /// <param name="value"></param>
    /// <param name="ex"></param>
    Task HandleException(T value, Exception ex);
}
