using System;

namespace Morph.Server.BusinessLogic.Infrastructure.Retry;

/// <summary>
/// Marks a service method whose task may be retried on failure: RetryCount more runs after the first,
/// RetryInSec seconds apart.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = true)]
public sealed class RetriableTaskAttribute : Attribute
{
    public int RetryCount { get; set; }

    public int RetryInSec { get; set; }
}
