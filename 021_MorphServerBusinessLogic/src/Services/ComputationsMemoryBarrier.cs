using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using JetBrains.Annotations;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services
{
    public class ComputationsMemoryBarrier
    : IComputationsMemoryBarrier
    {
        /// <summary>
        /// Maps run-as account id to the reason for blocking; at most one barrier per account.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _installedBarriers = new ConcurrentDictionary<Guid, string>();

        /// <summary>
        /// Устанавливает запрет на вычисления для указанной учётной записи
        /// </summary>
        /// <param name="runAsAccountRef">Учётная запись, от имени которой выполняются вычисления</param>
        /// <param name="reason">Причина установки запрета</param>
        public void SetBarrier([NotNull] RunAsAccountRef runAsAccountRef, [NotNull] string reason)
        {
            if (runAsAccountRef == null) throw new ArgumentNullException(nameof(runAsAccountRef));
            if (reason == null) throw new ArgumentNullException(nameof(reason));

            // TryAdd keeps the first reason, so a second SetBarrier for a blocked account is
            // ignored and its reason discarded.
            _installedBarriers.TryAdd(runAsAccountRef.Id, reason);
        }

        /// <summary>
        /// Уберает запрет на вычисления для указанной учётной записи
        /// </summary>
        /// <param name="runAsAccountRef">Учётная запись, от имени которой выполняются вычисления</param>
        public void DropBarrier([NotNull] RunAsAccountRef runAsAccountRef)
        {
            if (runAsAccountRef == null) throw new ArgumentNullException(nameof(runAsAccountRef));
            // Dropping a barrier that is not set does nothing.
            _installedBarriers.TryRemove(runAsAccountRef.Id, out _);
        }

        /// <summary>
        /// Возвращает true, если для указанного вычислительного агента установлен запрет на вычисления
        /// </summary>
        /// <param name="computingAgent">Вычислительный агент</param>
        public bool HasBarrierFor(IComputingAgent computingAgent)
        {
            if (computingAgent == null) throw new ArgumentNullException(nameof(computingAgent));
            // Agents are matched by their run-as account id, so a barrier blocks every agent
            // running under that account.
            return _installedBarriers.TryGetValue(computingAgent.RunAsAccountId, out _);
        }

        /// <summary>
        /// Возвращает true, если для указанного рабочего пространства сервера установлен запрет на вычисление
        /// </summary>
        /// <param name="serverSpace">Рабочее пространство</param>
        public bool HasBarrierFor([NotNull] IServerSpace serverSpace)
        {
            if (serverSpace == null) throw new ArgumentNullException(nameof(serverSpace));
            return _installedBarriers.TryGetValue(serverSpace.SpaceSecurity.RunAsAccountRef.Id, out _);
        }
    }
}
