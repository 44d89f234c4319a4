/*
 * Core shared connector payload: name, XML value, class and project version.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.SharedConnectors
{
    public sealed class SharedConnectorDataDto
    {
        /// <summary>
        /// Defaults to empty, so a request that omits Name or XmlValue fails [Required].
        /// </summary>
        [Required(ErrorMessage = "Name required.")]
        public string Name { get; set; } = "";

        [Required(ErrorMessage = "XmlValue required.")]
        public string XmlValue { get; set; } = "";

        public string Class { get; set; } = "";

        public int ProjectVersion { get; set; }
    }
}
