namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Defines access to the initiator context
    /// </summary>
    public interface IHasInitiatorContext
    {
        /// <summary>
        /// Identifies who or what started the work the implementing object represents.
        /// </summary>
        InitiatorContext InitiatorContext { get; }
    }
}
