/*
 * Describes one rule as a test on a capability and system, plus predicates over connector and
 * action types, each kept as a delegate that can be replaced.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Capabilities;
using System;

namespace Morph.DataDrivers.Capabilities.Discovery
{
    public class CompatibilityRule
    {
        private string description = string.Empty;
        /// <summary>
        /// Defaults to false, so a rule whose test is never set applies to nothing.
        /// </summary>
        private Func<ActionCapability, KnownSystem, bool> isApplicable = (a, c) => false;
        /// <summary>
        /// Both filters default to accepting every type, so an unset filter passes all types.
        /// </summary>
        private Func<Type, bool> connectorFilter = a => true;
        private Func<Type, bool> actionFilter = a => true;

        public string Description { get => description; set => description = value; }
        public Func<ActionCapability, KnownSystem, bool> IsApplicable { get => isApplicable; set => isApplicable = value; }
        public Func<Type, bool> ConnectorFilter { get => connectorFilter; set => connectorFilter = value; }
        public Func<Type, bool> ActionFilter { get => actionFilter; set => actionFilter = value; }
    }
}
