/*
 * Exposes the shared memory store over gRPC by turning each request DTO into a call on
 * ISharedMemoryShim and converting the result back into a DTO. Every method follows the same path:
 * it rejects a null request or required field and logs at verbose level. It then maps a null or
 * empty SpaceName to FSharpOption None and any other name to Some. Cell values and string-encoded
 * enums are converted where the request carries them before the shim is awaited. CallContext is
 * never read, and every shim call gets CancellationToken.None, so cancelling the gRPC call does
 * not stop the shim operation.
 */
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.SharedMemory;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using ProtoBuf.Grpc;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers
{
    public class SharedMemoryRPCController : ISharedMemoryRPCController
    {
        private readonly ISharedMemoryShim _sharedMemoryService;
        public SharedMemoryRPCController(ISharedMemoryShim sharedMemoryService)
        {
            _sharedMemoryService = sharedMemoryService;
        }

        public async Task<SharedMemoryCellDto> Remember(RememberRequestDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            var spaceName = request.SpaceName;
            var innerRequest = request.Request;
            if (innerRequest is null) throw new ArgumentNullException(nameof(innerRequest));
            Loggers.Wcf.Verbose("SharedMemoryRPCController - Remember: {key}", innerRequest.Key);
            // For example, SpaceName "orders" becomes Some("orders"), while null and "" both
            // become None.
            var space = string.IsNullOrEmpty(spaceName) ? Microsoft.FSharp.Core.FSharpOption<string>.None : Microsoft.FSharp.Core.FSharpOption<string>.Some(spaceName);
            // OverwriteBehavior arrives as a string and is parsed by Enum.Parse, which here is
            // case-sensitive. A name the enum lacks throws ArgumentException and fails the call,
            // while a numeric string such as "1" is taken as that underlying value.
            var request2 = new ShareMemoryRememberRequest
            {
                Key = innerRequest.Key,
                Value = SharedMemoryDtoBuilder.FromCellDto(innerRequest.Value),
                OverwriteBehavior = (OverwriteBehavior)Enum.Parse(typeof(OverwriteBehavior), innerRequest.OverwriteBehavior)
            };
            return SharedMemoryDtoBuilder.ToCellDto(await _sharedMemoryService.Remember(space, request2, CancellationToken.None));
        }
        /// <summary>
        /// Same as Remember, except the key, value and overwrite mode come as flat fields and go to
        /// the shim overload that takes them separately.
        /// </summary>
        public async Task<SharedMemoryCellDto> RememberValue(RememberValueRequestDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            var spaceName = request.SpaceName;
            var key = request.Key;
            var value = request.Value;
            var overwriteBehavior = request.OverwriteBehavior;
            if (key is null) throw new ArgumentNullException(nameof(key));
            Loggers.Wcf.Verbose("SharedMemoryRPCController - RememberValue: {key}", key);
            var space = string.IsNullOrEmpty(spaceName) ? Microsoft.FSharp.Core.FSharpOption<string>.None : Microsoft.FSharp.Core.FSharpOption<string>.Some(spaceName);
            var mappedValue = SharedMemoryDtoBuilder.FromCellDto(value);
            var overwrite = (OverwriteBehavior)Enum.Parse(typeof(OverwriteBehavior), overwriteBehavior);
            return SharedMemoryDtoBuilder.ToCellDto(await _sharedMemoryService.Remember(space, key, mappedValue, overwrite, CancellationToken.None));
        }
        public async Task<SharedMemoryCellDto> Recall(RecallRequestDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            var spaceName = request.SpaceName;
            var key = request.Key;
            var failIfMissing = request.FailIfMissing;
            if (key is null) throw new ArgumentNullException(nameof(key));
            Loggers.Wcf.Verbose("SharedMemoryRPCController - Recall: {key}", key);
            var space = string.IsNullOrEmpty(spaceName) ? Microsoft.FSharp.Core.FSharpOption<string>.None : Microsoft.FSharp.Core.FSharpOption<string>.Some(spaceName);
            // failIfMissing is passed through unchanged, so the shim decides what a missing key
            // yields.
            return SharedMemoryDtoBuilder.ToCellDto(await _sharedMemoryService.Recall(space, key, failIfMissing, CancellationToken.None));
        }
        public async Task<ForgetResponseDto> Forget(ForgetRequestDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            var spaceName = request.SpaceName;
            var key = request.Key;
            var failIfMissing = request.FailIfMissing;
            if (key is null) throw new ArgumentNullException(nameof(key));
            Loggers.Wcf.Verbose("SharedMemoryRPCController - Forget: {key}", key);
            var space = string.IsNullOrEmpty(spaceName) ? Microsoft.FSharp.Core.FSharpOption<string>.None : Microsoft.FSharp.Core.FSharpOption<string>.Some(spaceName);
            // The count from the shim is returned unchanged in the DTO.
            var count = await _sharedMemoryService.Forget(space, key, failIfMissing, CancellationToken.None);
            return new ForgetResponseDto
            {
                Count = count,
            };
        }
        public async Task<SharedMemoryListResponseDto> List(ListRequestDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            var spaceName = request.SpaceName;
            var keyPrefix = request.KeyPrefix;
            var offset = request.Offset;
            var maxCount = request.MaxCount;
            // An empty prefix passes this check; only null is refused.
            if (keyPrefix is null) throw new ArgumentNullException(nameof(keyPrefix));
            Loggers.Wcf.Verbose("SharedMemoryRPCController - List: {keyPrefix}", keyPrefix);
            var space = string.IsNullOrEmpty(spaceName) ? Microsoft.FSharp.Core.FSharpOption<string>.None : Microsoft.FSharp.Core.FSharpOption<string>.Some(spaceName);
            // offset and maxCount are passed after the cancellation token, matching the parameter
            // order of the shim's List.
            return SharedMemoryDtoBuilder.ToListResponseDto(await _sharedMemoryService.List(space, keyPrefix, CancellationToken.None, offset, maxCount));
        }
        public async Task<SharedMemoryCellDto> Increment(IncrementRequestDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            var spaceName = request.SpaceName;
            var key = request.Key;
            var value = request.Value;
            var missingKeyBehavior = request.MissingKeyBehavior;
            if (key is null) throw new ArgumentNullException(nameof(key));
            Loggers.Wcf.Verbose("SharedMemoryRPCController - Increment: {key}", key);
            var space = string.IsNullOrEmpty(spaceName) ? Microsoft.FSharp.Core.FSharpOption<string>.None : Microsoft.FSharp.Core.FSharpOption<string>.Some(spaceName);
            var mappedValue = SharedMemoryDtoBuilder.FromCellDto(value);
            // MissingKeyBehavior is parsed from its string in the same way as OverwriteBehavior in
            // Remember, with the same ArgumentException on an unknown name.
            var missingKey = (MissingKeyBehavior)Enum.Parse(typeof(MissingKeyBehavior), missingKeyBehavior);
            return SharedMemoryDtoBuilder.ToCellDto(await _sharedMemoryService.Increment(space, key, mappedValue, missingKey, CancellationToken.None));
        }
        public async Task<SharedMemoryListResponseDto> RecallList(RecallListRequestWrapperDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            var spaceName = request.SpaceName;
            var innerRequest = request.Request;
            if (innerRequest is null) throw new ArgumentNullException(nameof(innerRequest));
            Loggers.Wcf.Verbose("SharedMemoryRPCController - RecallList");
            var space = string.IsNullOrEmpty(spaceName) ? Microsoft.FSharp.Core.FSharpOption<string>.None : Microsoft.FSharp.Core.FSharpOption<string>.Some(spaceName);
            // The keys go to the shim unchanged together with the parsed KeyNotFoundOption, and
            // the result is built into the same list DTO that List returns.
            var keyNotFoundOption = (SharedMemoryRecallKeyNotFoundOption)Enum.Parse(typeof(SharedMemoryRecallKeyNotFoundOption), innerRequest.KeyNotFoundOption);
            return SharedMemoryDtoBuilder.ToListResponseDto(await _sharedMemoryService.RecallList(space, innerRequest.Keys, keyNotFoundOption, CancellationToken.None));
        }
    }
}
