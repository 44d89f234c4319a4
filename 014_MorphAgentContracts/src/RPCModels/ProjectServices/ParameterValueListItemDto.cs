namespace Morph.AgentContracts.RPCModels.ProjectServices {
    [PBC]
    public sealed class ParameterValueListItemDto {
        /// <summary>
        /// Both strings start empty, so a new item never holds null.
        /// </summary>
        [PM(1)] public string Value { get; set; } = string.Empty;
        [PM(2)] public string Label { get; set; } = string.Empty;
    }
}
