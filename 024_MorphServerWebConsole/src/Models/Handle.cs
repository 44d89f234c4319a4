/*
 * Immutable holder for a single string value set at construction.
 */
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.Models;

public sealed class Handle
{
	public string Value { get; }

	public Handle(string value)
	{
		this.Value = value;
	}
}
