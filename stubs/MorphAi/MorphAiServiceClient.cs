// Stand-in for the client of the maker's AI service (a service elsewhere, not rebuilt): the desktop's expression
// assistant, the AI feedback panels and the action search reach it. It answers as a client whose service cannot be
// reached: feedback is not available and a generation fails; it sends nothing anywhere.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Ai;

/// <summary>
/// Stand-in for the client of the maker's AI service, which the desktop's expression assistant, the AI
/// feedback panels and the action search reach (generation of a formula from a prompt, feedback on an AI
/// answer). The service is outside this tree and how the client talks to it stands nowhere, so this client
/// answers as one whose service cannot be reached: feedback is not available and a generation fails. It
/// sends nothing anywhere.
/// </summary>
public sealed class MorphAiServiceClient
{
	/// <summary>The licence signature the requests would carry (the expression dialog sets it); no request is sent, so it is not kept.</summary>
	public void SetSignature(string value)
	{
	}

	public bool IsFeedbackAvailable(string exampleName) => false;

	public Task SendFeedback(string exampleName, bool positive, string comments) =>
		Task.FromException(new InvalidOperationException("The AI service is not available."));

	public Task<string> GenerateExpression(string prompt, string[] epilogueLines, string[] setupLines, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		return Task.FromException<string>(new InvalidOperationException("The AI service is not available."));
	}
}
