namespace Morph.Server.FSLogic.SpaceConfigConversion
{
    using System;
    using System.Threading.Tasks;
    using Morph.Server.FSLogic.Converters;


    /// <summary>
    /// What strategy to use to migrate given space in background.
    /// </summary>
    [Serializable]
    public abstract class SpaceConversionStrategyBase : ISpaceConversationStrategy
    {
        // ReSharper disable once InconsistentNaming
        internal int version;

        /// <summary>
        /// Determines whether the conversion strategy has side effects like writing into file system.
        /// </summary>
        /// <returns>true if the conversion strategy has side effects, false otherwise.</returns>
        public abstract bool HasSideEffects { get; }

        /// <summary>
        /// Applies migration to this conversion context.
        /// </summary>
        public abstract Task ConvertAsync(SpaceConversationContext context);
    }
}
