/*
 * Names an item inside FolderPath to hide or unhide; Name is required.
 */
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class FolderHideUnhideRequestDto
    {
        public string FolderPath { get; set; }

        [Required(ErrorMessage = "Name is required.")]
        public string Name { get; set; }
    }
}
