namespace Morph.Server.Dto.V1.IdentityManagement
{
    /// <summary>
    /// Represents external identity info.
    /// </summary>
    public sealed class ResolvedExtIdentityDto
    {
        /// <summary>
        /// Identity provider definition.
        /// </summary>
        public IdPDefinitionDto IdPDefinition {get; set;}
        
        /// <summary>
        /// Identity provider specific format of external identity name.
        /// </summary>
        public string FullyQualifiedName { get; set; }
    }
}
