/*
 * Keeps one trigger handler for each pair of space and task, and feeds start requests to that
 * handler. ProcessAsync checks the request, then the private enqueue step looks up the pair; on
 * first use it resolves a handler from the service provider and stores it in the map. Both
 * DestroyAsync overloads pick the matching entries, call Destroy on each handler and drop it from
 * the map. A later request for the same pair therefore gets a newly resolved handler.
 */
namespace Morph.Server.BusinessLogic.Services.Triggers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.Scheduler;
using Morph.Server.FSLogic.Interfaces;

public class BoundedTriggerTaskExecutor : IBoundedTriggerTaskExecutor
{
	/// <summary>
	/// Map key. The space name is normalized in the constructor, so names that normalize to the
	/// same value share one handler.
	/// </summary>
	private struct DataKey : IEquatable<DataKey>
	{
		private readonly string _spaceNameNormalized;

		private Guid _taskId;

		public string SpaceNameNormalized => _spaceNameNormalized;

		public Guid TaskId => _taskId;

		public DataKey(string spaceName, Guid taskId)
		{
			if (spaceName == null)
			{
				throw new ArgumentNullException("spaceName");
			}
			_spaceNameNormalized = SpaceBaseHelper.NormalizeName(spaceName);
			_taskId = taskId;
		}

		public bool Equals(DataKey other)
		{
			if (_spaceNameNormalized == other._spaceNameNormalized)
			{
				return _taskId.Equals(other._taskId);
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			if (obj is DataKey)
			{
				DataKey other = (DataKey)obj;
				return Equals(other);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Multiplies the name hash by 397 and XORs it with the task hash. The null check
			// covers default(DataKey), whose name field is never set.
			return ((_spaceNameNormalized != null) ? _spaceNameNormalized.GetHashCode() : 0) * 397 ^ _taskId.GetHashCode();
		}
	}

	private readonly IServiceProvider _serviceProvider;

	private readonly IEventBusPipe<BoundedTriggerTaskExecutor> _eventBusPipe;

	private Dictionary<DataKey, ITaskTriggeringHandler> _executors = new Dictionary<DataKey, ITaskTriggeringHandler>();

	public BoundedTriggerTaskExecutor(IServiceProvider serviceProvider, IEventBusPipe<BoundedTriggerTaskExecutor> eventBusPipe)
	{
		_serviceProvider = serviceProvider;
		_eventBusPipe = eventBusPipe;
	}

	private async ValueTask EnqueueStartTaskRequestAsync(TaskTriggerHandlerMessage.StartTask startTaskRequest)
	{
		if (startTaskRequest == null)
		{
			throw new ArgumentNullException("startTaskRequest");
		}
		DataKey key = new DataKey(startTaskRequest.SpaceName, startTaskRequest.TaskId);
		// A handler is resolved only when the key is missing, so later requests for the same space
		// and task go to the same handler.
		if (!_executors.TryGetValue(key, out var value))
		{
			value = _serviceProvider.GetRequiredService<ITaskTriggeringHandler>();
			_executors[key] = value;
		}
		await value.EnqueueMessageAsync(startTaskRequest);
	}

	public async ValueTask ProcessAsync(TaskTriggerHandlerMessage.StartTask startTaskRequest)
	{
		if (startTaskRequest == null)
		{
			throw new ArgumentNullException("startTaskRequest");
		}
		await EnqueueStartTaskRequestAsync(startTaskRequest);
	}

	public ValueTask DestroyAsync(string spaceName)
	{
		if (spaceName == null)
		{
			throw new ArgumentNullException("spaceName");
		}
		string spaceNameNormalized = SpaceBaseHelper.NormalizeName(spaceName);
		// Matching entries are copied to an array first, because removing from a Dictionary while
		// enumerating it throws InvalidOperationException.
		KeyValuePair<DataKey, ITaskTriggeringHandler>[] array = (from x in _executors
			where x.Key.SpaceNameNormalized == spaceNameNormalized
			select x).ToArray();
		for (int i = 0; i < array.Length; i++)
		{
			KeyValuePair<DataKey, ITaskTriggeringHandler> keyValuePair = array[i];
			keyValuePair.Value.Destroy();
			_executors.Remove(keyValuePair.Key);
		}
		return new ValueTask();
	}

	public ValueTask DestroyAsync(string spaceName, Guid taskId)
	{
		if (spaceName == null)
		{
			throw new ArgumentNullException("spaceName");
		}
		string spaceNameNormalized = SpaceBaseHelper.NormalizeName(spaceName);
		// Matches at most one entry, since the normalized name and the task id together form the
		// key. No match leaves the map unchanged.
		KeyValuePair<DataKey, ITaskTriggeringHandler>[] array = (from x in _executors
			where x.Key.SpaceNameNormalized == spaceNameNormalized && x.Key.TaskId == taskId
			select x).ToArray();
		for (int i = 0; i < array.Length; i++)
		{
			KeyValuePair<DataKey, ITaskTriggeringHandler> keyValuePair = array[i];
			keyValuePair.Value.Destroy();
			_executors.Remove(keyValuePair.Key);
		}
		return new ValueTask();
	}
}
