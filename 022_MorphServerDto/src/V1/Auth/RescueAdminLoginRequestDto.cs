using System;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Auth
{
    /// <summary>
    /// Rescue Admin Variant 1: Initiate Request DTO
    /// </summary>
    public sealed class RescueAdminLoginInitRequestDto
    {
        /// <summary>
        /// Server Side Random String
        /// </summary>
        [MinLength(32)]
        public string RndM { get; set; }

        /// <summary>
        /// Device Token
        /// </summary>
        [MinLength(1)]
        public string RequestToken { get; set; }


        /// <summary>
        /// Pipe ID specifing data exchange pipe between the client side proxy and the server
        /// must be passed as decimal value
        /// </summary>
        [MinLength(1)]
        public string PipeHandle { get; set; }
    }

    /// <summary>
    /// Rescue Admin Variant 1: Initiate Response DTO
    /// </summary>
    public sealed class RescueAdminLoginInitResponseDto
    {
        /// <summary>
        /// Session registration token, that was issued at the moment of data pipe creation
        /// </summary>
        public string Sr { get; set; }
    }
}
