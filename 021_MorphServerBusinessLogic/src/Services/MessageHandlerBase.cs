/*
 * Reports TEvent as a handler's only known message type unless a subclass overrides it.
 */
using System;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
	public abstract class MessageHandlerBase<TEvent> : IHasKnowMessageTypes where TEvent : class
	{
		public virtual Type[] KnownMessageTypes { get; } = { typeof(TEvent) };
	}
	
}
