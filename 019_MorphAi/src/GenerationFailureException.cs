using System;

namespace Morph.Ai;

/// <summary>
/// An AI generation that the service answered with a failure (its message is shown as a validation
/// message by the expression assistant).
/// </summary>
public sealed class GenerationFailureException : Exception
{
	public GenerationFailureException(string message) : base(message)
	{
	}
}
