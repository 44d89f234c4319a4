using System;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Collections.Generic;
using Morph.CSContracts.Authentication;
using Morph.CSContracts.DataConnectors;
using Morph.FSContracts;
using Morph.CSContracts.HTTPSignature;
using Morph.Server.Sdk.Events;

namespace Morph.DataDrivers.Database
{
	public static partial class DatabaseUtil
	{
		/// <summary>
		/// Databases tend to limit the number of parameters that can be supplied to a single select, insert delete etc query.
		/// For example, SQL server limits it to 2100. To overcome this limitation a large collection of parameters should be 
		/// split into chunks. This function calculates such chunks.
		/// </summary>
		/// <param name="startIndex">Start index of the whole collection to split.</param>
		/// <param name="lastIndex">Last index of the whole collection to split.</param>
		/// <param name="maxChunkSize">Max size of the returned chunk.</param>
		/// <returns>[(Index of the first item, Index of the last item)], for example, for (0, 9, 3) it will return [(0,2), (3, 5),(6, 8), (9, 9)].</returns>
		public static IEnumerable<Tuple<int, int>> CalculateParametersChunks(int startIndex, int lastIndex, int maxChunkSize)
		{
			if (startIndex < 0)
				throw new ArgumentException("ParameterCannotBeNegative");
			
			if (lastIndex < startIndex)
				throw new ArgumentException("ParameterIsLessThanParameter");

			if (maxChunkSize <= 0)
				throw new ArgumentException("ParameterCannotBeLessOrEqualToZero", "maxChunkSize" );

			int currentStart = startIndex;
			int currentLast = lastIndex;
			var rangeLength = currentLast - currentStart + 1;
			// Decimal division avoids the truncation of integer division before rounding up.
			var chunksCount = (int) Math.Ceiling((decimal) rangeLength / maxChunkSize);
			for (int i = 0; i < chunksCount; i++)
			{
				int chunkStart = currentStart + i * maxChunkSize;
				int chunkLast =  i == chunksCount - 1 ? currentLast : currentStart + ((i + 1) * maxChunkSize)  - 1;
				yield return new Tuple<int, int>(chunkStart, chunkLast);
			}
		}
	}
}
