using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.FSContracts;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.SharedMemory;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
	/// <summary>
	/// The space shared memory calls (api/v1/space/{space}/sharedmemory: item, list) as the desktop's remote shared
	/// memory makes them: the value kept or listed is given back, a failed call throws the server's error.
	/// </summary>
	public sealed partial class ExtendedMorphServerApiClient
	{
		public async Task<SharedMemoryValue> SharedMemoryRemember(ApiSession session, string spaceName, string key, SharedMemoryValue value, OverwriteBehavior overwriteBehavior, CancellationToken cancellationToken)
		{
			var request = new SetSharedMemoryValueDto
			{
				Key = key,
				Value = ToValueDto(value),
				OverwriteBehavior = overwriteBehavior switch
				{
					OverwriteBehavior.FailIfKeyExists => "fail",
					OverwriteBehavior.IgnoreIfKeyExists => "ignore",
					_ => "overwrite"
				}
			};
			return (await Call(session, (s, t) => restAdapter.SetSharedMemoryValue(s, spaceName, protectionOtpToken, request, t), ToValue, cancellationToken)).GetOrThrow();
		}

		public async Task<SharedMemoryValue> SharedMemoryRecall(ApiSession session, string spaceName, string key, CancellationToken cancellationToken) =>
			(await Call(session, (s, t) => restAdapter.GetSharedMemoryValue(s, spaceName, protectionOtpToken, key, t), ToValue, cancellationToken)).GetOrThrow();

		public async Task<int> SharedMemoryForget(ApiSession session, string spaceName, string key, CancellationToken cancellationToken) =>
			(await Call(session, (s, t) => restAdapter.DeleteSharedMemoryValue(s, spaceName, protectionOtpToken, key, t), dto => dto.DeletedCount, cancellationToken)).GetOrThrow();

		public async Task<SharedMemoryListResponse> SharedMemoryList(ApiSession session, string spaceName, string keyPrefix, int offset, int limit, CancellationToken cancellationToken) =>
			(await Call(session, (s, t) => restAdapter.ListSharedMemoryValues(s, spaceName, protectionOtpToken, keyPrefix, offset, limit, t),
				dto => new SharedMemoryListResponse
				{
					Items = dto.Items.Select(item => new SharedMemoryListItem { Key = item.Key, Value = ToValue(item.Value), Author = item.Author, Modified = item.Modified }).ToList(),
					HasMore = dto.HasMore
				}, cancellationToken)).GetOrThrow();

		/// <summary>
		/// The server's form of a value: its type code and its text (numbers in invariant culture).
		/// </summary>
		private static SharedMemoryValueDto ToValueDto(SharedMemoryValue value) => value switch
		{
			SharedMemoryValue.Text text => new SharedMemoryValueDto { TypeCode = SharedMemoryValueDto.TypeCodes.Text, Contents = text.Value },
			SharedMemoryValue.Number number => new SharedMemoryValueDto { TypeCode = SharedMemoryValueDto.TypeCodes.Number, Contents = number.Value.ToString(CultureInfo.InvariantCulture) },
			SharedMemoryValue.Boolean boolean => new SharedMemoryValueDto { TypeCode = SharedMemoryValueDto.TypeCodes.Boolean, Contents = boolean.Value ? "true" : "false" },
			SharedMemoryValue.Error error => new SharedMemoryValueDto { TypeCode = SharedMemoryValueDto.TypeCodes.Error, Contents = error.Message },
			_ => new SharedMemoryValueDto { TypeCode = SharedMemoryValueDto.TypeCodes.Nothing }
		};

		private static SharedMemoryValue ToValue(SharedMemoryValueDto value) => ToCell(value) switch
		{
			Cell.Text text => SharedMemoryValue.NewText(text.Item),
			Cell.Number number => SharedMemoryValue.NewNumber(number.Item),
			Cell.Boolean boolean => SharedMemoryValue.NewBoolean(boolean.Item),
			Cell.Error error => SharedMemoryValue.NewError(error.Item),
			_ => SharedMemoryValue.NewNothing()
		};
	}
}
