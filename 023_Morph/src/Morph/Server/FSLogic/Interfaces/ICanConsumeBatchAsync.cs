using System.Threading.Tasks;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Represents a consumer that handles events in batch
/// </summary>
/// <typeparam name="T"></typeparam>
public interface ICanConsumeBatchAsync<T>
{
    /// <summary>
    /// Handles batch of events that can be used in a single msg
    /// </summary>
    /// <param name="value"></param>
    Task HandleAsync(T[] value);
}
