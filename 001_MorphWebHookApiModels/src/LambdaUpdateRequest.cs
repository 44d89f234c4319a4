/*
 * Carries an optional override lambda id and a debug-mode flag.
 */
namespace Morph.WebHook.ApiModels
{

    public class LambdaUpdateRequest
    {
        /// <summary>
        /// The default! initializer leaves this null until a value is set.
        /// </summary>
        public string? OverrideLambdaId { get; set; } = default!;

        public bool DebugMode { get; set; }
    }
}
