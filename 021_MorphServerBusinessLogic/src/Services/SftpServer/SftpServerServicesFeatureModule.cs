/*
 * Holds one space's SFTP feature state. When an operating state is replaced by a non-operating
 * one, it first shuts down the feature data carried by the old state.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    public class SftpServerServicesFeatureModule : ISftpServerServicesFeatureModule
    {
        private SpaceFeatureState<ISftpServerFeature> _state;
        public SftpServerServicesFeatureModule(string spaceName, SpaceFeatureState<ISftpServerFeature> state)
        {
            _state = state;
            SpaceName = spaceName;
        }

        public string SpaceName { get; }

        public SpaceFeatureState<ISftpServerFeature> FeatureState => _state;

        /// <summary>
        /// Only the transition from operating to non-operating triggers shutdown. Every other
        /// transition just replaces the stored state.
        /// </summary>
        public async Task SetStateAsync(SpaceFeatureState<ISftpServerFeature> state)
        {
            if (FeatureState.IsOperating &&
                state.IsOperating == false)
            {
                await ShutdownAsync(FeatureState);
            }

            _state = state ?? throw new ArgumentNullException(nameof(state));
        }

        private async Task ShutdownAsync(SpaceFeatureState<ISftpServerFeature> state)
        {
            var featureOption = state.GetData();
            // Shutdown runs only when the old state carries feature data.
            if (featureOption.IsSome())
            {
                await featureOption.Value.ShutdownAsync();
            }
        }
    }
}
