namespace Morph.Server.Dto.V1.IdentityManagement
{
    /// <summary>
    /// There are no JsonProperty names here, so the wire names follow the serializer's settings.
    /// IdPType carries no string converter.
    /// </summary>
    public class IdPDefinitionDto
    {
        /// <summary>
        /// Identity provider id.
        /// </summary>
        public string IdPId { get; set; }
        
        /// <summary>
        /// Identity provider's name.
        /// </summary>
        public string IdPDisplayName { get; set; }

        /// <summary>
        /// Identity provider type.
        /// </summary>
        public IdPTypeDto IdPType { get; set; }
    }
}
