/*
 * Gives callers the task feature of a space, its repository, its tasks and its task count, all
 * read through the tasks orchestrator's per-space feature state. Lookups come in two forms.
 * GetComposedServerTaskFeature and GetTaskRepository throw an exception that says why the feature
 * can't be used. The option-returning and default-returning methods instead turn an unusable
 * feature into none, an empty array or zero. Of the two state-matching methods, only the Operating
 * and Reloading states hand out a feature.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.Services.SpaceTasks
{
    public class SpaceTasksService : ISpaceTasksService
    {
        private readonly ISpaceTasksServicesOrchestrator _spaceTasksServicesOrchestrator;

        private ReadOnlyObservableCollection<ServerJob> _empty =
            new ReadOnlyObservableCollection<ServerJob>(new ObservableCollection<ServerJob>(Array.Empty<ServerJob>()));
        
        
        public SpaceTasksService(ISpaceTasksServicesOrchestrator spaceTasksServicesOrchestrator)
        {
            _spaceTasksServicesOrchestrator = spaceTasksServicesOrchestrator;
        }

        /// <summary>
        /// Chains three optional steps: the orchestrator's entry for the space, the data held by
        /// its feature state, and the task with the given id. None at any step gives none, so a
        /// missing space, an unusable feature and an unknown id all look the same to the caller.
        /// </summary>
        public FSharpOption<ServerJob> GetSpaceTaskOption(IServerSpace space, Guid taskId)
        {
            return OptionExt.OptionBind(
                OptionExt.OptionBind(_spaceTasksServicesOrchestrator.GetForSpace(space), x => x.FeatureState.GetData()),
                x => x.ServerTasksRepository.SpaceTasks.GetJobById(taskId));
        }

        public IComposedServerTaskFeature GetComposedServerTaskFeature(IServerSpace serverSpace)
        {
            // Maps each feature state either to the feature or to an exception. Reloading still
            // hands out the feature it carries, so task calls keep working during a reload.
            // NotLicensed reports only the last of its reasons, while ConfigurationError and
            // FatalLoadError rethrow the exception they carry. A state that matches none of the
            // branches ends in NotSupportedException.
            ComposedServerTaskFeature _getfServerTaskFeature(IServerSpace space)
            {
                var feature = _spaceTasksServicesOrchestrator.GetForSpace(space);
                if (OptionExt.IsNone(feature))
                {
                    throw new Exception("Tasks are disabled or not properly initialized");
                }
                else
                {
                    var state = feature.Value.FeatureState;
                    if (state.IsDisabled)
                    {
                        throw new Exception("Tasks are disabled");
                    }
                    else if (state.IsInitializing)
                    {
                        throw new Exception("Tasks are initializing");
                    }
                    else if (state is SpaceFeatureState<ComposedServerTaskFeature>.Operating ops)
                    {
                        return ops.Item;
                    }
                    else if (state is SpaceFeatureState<ComposedServerTaskFeature>.Reloading or)
                    {
                        return or.Item;
                    }
                    else if (state is SpaceFeatureState<ComposedServerTaskFeature>.NotLicensed nl)
                    {
                        throw new Exception(nl.reason.Last());
                    }
                    else if (state is SpaceFeatureState<ComposedServerTaskFeature>.ConfigurationError ce)
                    {
                        throw ce.Item;
                    }
                    else if (state is SpaceFeatureState<ComposedServerTaskFeature>.FatalLoadError le)
                    {
                        throw le.Item;
                    }

                    throw new NotSupportedException();
                }
            }

            return _getfServerTaskFeature(serverSpace);
        }

        /// <summary>
        /// Mirrors GetComposedServerTaskFeature but looks the space up by name. It returns none for
        /// every state that method throws on, except an unrecognised state, which still throws
        /// NotSupportedException.
        /// </summary>
        public FSharpOption<IComposedServerTaskFeature> TryGetComposedServerTaskFeature(string spaceName)
        {
            var feature = _spaceTasksServicesOrchestrator.GetForSpace(spaceName);
            if (OptionExt.IsNone(feature))
            {
                return FSharpOption<IComposedServerTaskFeature>.None;
            }
            else
            {
                var state = feature.Value.FeatureState;
                if (state.IsDisabled)
                {
                    return FSharpOption<IComposedServerTaskFeature>.None;
                }
                else if (state.IsInitializing)
                {
                    return FSharpOption<IComposedServerTaskFeature>.None;
                }
                else if (state is SpaceFeatureState<ComposedServerTaskFeature>.Operating ops)
                {
                    return FSharpOption<IComposedServerTaskFeature>.Some(ops.Item);
                }
                else if (state is SpaceFeatureState<ComposedServerTaskFeature>.Reloading or)
                {
                    return FSharpOption<IComposedServerTaskFeature>.Some(or.Item);
                }
                else if (state is SpaceFeatureState<ComposedServerTaskFeature>.NotLicensed nl)
                {
                    return FSharpOption<IComposedServerTaskFeature>.None;
                }
                else if (state is SpaceFeatureState<ComposedServerTaskFeature>.ConfigurationError ce)
                {
                    return FSharpOption<IComposedServerTaskFeature>.None;
                }
                else if (state is SpaceFeatureState<ComposedServerTaskFeature>.FatalLoadError le)
                {
                    return FSharpOption<IComposedServerTaskFeature>.None;
                }

                throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Throws the same exceptions as GetComposedServerTaskFeature when the feature can't be
        /// used.
        /// </summary>
        public IServerTasksRepository GetTaskRepository(IServerSpace serverSpace)
        {
            return GetComposedServerTaskFeature(serverSpace).ServerTasksRepository;
        }

        /// <summary>
        /// Uses the same chain as GetSpaceTaskOption but maps to the whole task array; when any
        /// step yields none, the caller gets an empty array rather than null.
        /// </summary>
        public ServerJob[] GetTasksOrEmptyArray(IServerSpace space)
        {
            var maybe = OptionExt.OptionMap(OptionExt.OptionBind(_spaceTasksServicesOrchestrator.GetForSpace(space), x => x.FeatureState.GetData()),
                x => x.ServerTasksRepository.SpaceTasks.GetTasks()
            );
            
            if (OptionExt.IsSome(maybe))
            {
                return maybe.Value;
            }
            else
            {
                return Array.Empty<ServerJob>();
            }
        }

        /// <summary>
        /// Reads TaskCount from the repository through the same chain and falls back to 0, so a
        /// space with no usable feature reads as having no tasks.
        /// </summary>
        public int GetTasksCount(IServerSpace space)
        {
            return OptionExt.DefaultValue(
                OptionExt.OptionMap(OptionExt.OptionBind(_spaceTasksServicesOrchestrator.GetForSpace(space), x => x.FeatureState.GetData()), x => x.ServerTasksRepository.TaskCount),
                0);
        }
    }
}
