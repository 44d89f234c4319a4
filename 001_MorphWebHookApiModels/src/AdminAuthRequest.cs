using System;
using System.ComponentModel.DataAnnotations;

namespace Morph.WebHook.ApiModels
{
    /// <summary>
    /// Simple authentication model.
    /// </summary>
    public class AdminAuthRequest
    {
        /// <summary>
        /// The key used to gain access to admin API calls.
        /// </summary>
        [Required]
        public string AdminKey { get; set; }

        /// <summary>
        /// Date when the auth request was submitted.
        /// </summary>
        public DateTime Issued { get; set; } = DateTime.UtcNow;
    }
}
