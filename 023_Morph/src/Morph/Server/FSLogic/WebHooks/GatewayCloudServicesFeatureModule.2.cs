/*
 * Holds a space's name and its current web-automation feature state, and lets the state be
 * replaced. The public members and the explicit interface members read and write the same two
 * fields, so a state set through either route is seen by both.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.WebHooks
{
    [Serializable]
    public class GatewayCloudServicesFeatureModule : IWebAutomationServicesFeatureModule
    {
        internal string spaceName;
        internal SpaceFeatureState<IWebAutomationFeature> _state;

        public GatewayCloudServicesFeatureModule(string spaceName, SpaceFeatureState<IWebAutomationFeature> state)
        {
            this.spaceName = spaceName;
            _state = state;
        }

        public string SpaceName => spaceName;

        public SpaceFeatureState<IWebAutomationFeature> State => _state;

        /// <summary>
        /// Swaps the stored state in place and finishes at once, so a caller awaiting it sees the
        /// new value as soon as the call returns.
        /// </summary>
        public Task SetStateAsync(SpaceFeatureState<IWebAutomationFeature> state)
        {
            _state = state;
            return Task.CompletedTask;
        }

        string IHasSpaceName.SpaceName => spaceName;

        SpaceFeatureState<IWebAutomationFeature> ISpaceFeatureModule<IWebAutomationFeature>.FeatureState => _state;

        Task ISpaceFeatureModule<IWebAutomationFeature>.SetStateAsync(SpaceFeatureState<IWebAutomationFeature> x)
        {
            return SetStateAsync(x);
        }
    }
}
