/*
 * Features that a license can switch on, stored as bit flags so that several can be held in one
 * value.
 */
using System;

namespace Morph.Engine.Licensing.Types
{
	/// <summary>
	/// Flags allows values to be combined with bitwise OR: for example, CommandLineMode |
	/// FileSplitter is 8 + 16 = 24.
	/// </summary>
	[Serializable]
	[Flags]
	internal enum Features
	{
		None = 0,
		UnlimitedTransformations = 1,
		UnlimitedIterations = 2,
		ExecutePrograms = 4,
		CommandLineMode = 8,
		FileSplitter = 16,               // 1 << 4   0000 0000 0000 0000 0000 0000 0001 0000
		InputTransformation = 32,        // 1 << 5   0000 0000 0000 0000 0000 0000 0010 0000
		FetchEmailTransfromation = 64,   // 1 << 6   0000 0000 0000 0000 0000 0000 0100 0000
		FileTransferTransformation = 128,// 1 << 7   0000 0000 0000 0000 0000 0000 1000 0000
		AllFeatures = 536870911,
	}
}
