using System;
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Makes numeric event ids from a timestamp.
/// </summary>
public interface IEventIdSequenceGenerator
{
    /// <summary>
    /// Generates numeric id based on provided datetime
    /// </summary>
    /// <param name="dateTimeUtc"></param>
    long GenerateNext(DateTime dateTimeUtc);
}
