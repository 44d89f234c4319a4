using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Messaging;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Scheduler;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;

namespace Morph.DataDrivers.Database
{
	public static partial class DatabaseUtil
	{

		/// <summary>
		/// Generates ranges for splitting a range into smaller populated chunks.
		/// </summary>
		/// <param name="overallRange">The full range to split</param>
		/// <param name="chunkSize">The max length of a chunk</param>
		/// <returns>A sequence of ranges, each no more than chunkSize in length.</returns>
		public static IEnumerable<Tuple<int, int>> GenerateChunkRanges(Tuple<int, int> overallRange, int chunkSize)
		{
			// This is an iterator, so these checks run on the first MoveNext, not when the method
			// is called.
			if (overallRange.Item1 < 0)
			{
				throw new ArgumentException("The rangeStart must be non-negative");
			}
			if (overallRange.Item2 < overallRange.Item1)
			{
				throw new ArgumentException("The rangeEnd must be greater than rowStart");
			}
			if (chunkSize <= 0)
			{
				// A zero chunk size would divide by zero in the chunk count below.
				throw new ArgumentException("chunkSize must be positive", "chunkSize");
			}

			int rangeStart = overallRange.Item1;
			int rangeEnd = overallRange.Item2; // inclusive
			// Both ends count, so the range (3,3) holds one value and yields the single chunk
			// (3,3).
			int totalDataCount = rangeEnd - rangeStart + 1; // also inclusive
			// Example: range (0,11) with chunk size 5 holds 12 values, and Ceiling(12/5) = 3
			// chunks: (0,4), (5,9), (10,11).
			int chunkCount = (int) Math.Ceiling(totalDataCount / (decimal) chunkSize); // Division must be perfomed in decimal to avoid integer truncation issues.
			for (int i = 0; i < chunkCount; i++) // Zero-based counting
			{
				int currentChunkStart = rangeStart + (i * chunkSize);
				int currentChunkEnd;
				if (i == chunkCount - 1) // Last chunk is a special case. It might not be the full chunk size. The others are easy though.
				{
					currentChunkEnd = rangeEnd;
				}
				else
				{
					// Ex: First chunk with chunk size of 5 would start at 0 (0 + 0*5) and end at 4 (0 + (0+1)*5 -1)
					currentChunkEnd = rangeStart + ((i + 1) * chunkSize) - 1;
				}
				var rangeTuple = new Tuple<int, int>(currentChunkStart, currentChunkEnd);
				yield return rangeTuple;
			}
		}
	}
}
