// The enum that stood in ImapSync.cs beside the e-mail code, moved here unchanged (src/Morph.Engine.cs reads it).
namespace Morph.Engine.Email
{
	[System.Serializable]
	[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public enum MessageFailureHandling
	{
		/// <summary>
		/// Warn is 0, so default(MessageFailureHandling) is Warn.
		/// </summary>
		Warn = 0,
		Result = 1,
		Fail = 2
	}
}
