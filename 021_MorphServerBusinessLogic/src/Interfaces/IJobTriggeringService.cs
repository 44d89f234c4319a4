using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Scheduler;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// интерфейс сервиса запуска задач - может обрабатывать запросы на запуски задач, инициированные
    /// планировщиком, или с внешних источников.
    /// </summary>
    public interface IJobTriggeringService
    {
        /// <summary>
        /// вычисляет сигнатуру для триггерного токена, полученного запросом по ссылке запуска, чтобы
        /// сравнить её с проверочной и верифицировать легитимность запроса. 
        /// </summary>
        string GenerateJobTriggerTokenSignatute(IServerSpace serverSpace, ServerJob job);

        /// <summary>
        /// проверяет сигнатуру запуска задачи по ссылке, чтобы убедиться, что запрос легитимный.
        /// </summary>
        bool IsJobTriggeringTokenSignatureValid(IServerSpace serverSpace, ServerJob job, string token);

        /// <summary>
        /// запускает задачу, начиная её инициирование с поступившего GET запроса на адрес вида
        /// {siteUrl}/api/space/{spaceName}/job/{jobName}/start/{tokenSignature}&{jobParameters} 
        /// </summary>
        Task StartJobByGetRequest(
            IServerSpace space, 
            ServerJob job, 
            List<JobParameter> jobParameters,
            string tokenSignature);

        /// <summary>
        /// запускает задачу вручную с заданными параметрами.
        /// </summary>
        Task StartJobManual(
            IServerSpace space,
            ServerJob job,
            List<JobParameter> jobParameters);
        
        /// <summary>
        /// запускает запланированную задачу.
        /// </summary>
        Task StartJobBySchedule(
                IServerSpace space,
                ServerJob job);

        /// <summary>
        /// отправляет агенту запрос на остановку работы задачи.
        /// </summary>
        Task CancelJob(
                IServerSpace space,
                ServerJob job);
    }
}
