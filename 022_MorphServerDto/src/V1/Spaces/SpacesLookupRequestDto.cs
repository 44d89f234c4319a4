/*
 * Request to look up spaces by name; it is rejected when no names are given.
 */
using Morph.Server.Dto.V1.Spaces;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpacesLookupRequestDto : IValidatableObject
    {
        public List<string> SpaceNames { get; set; }  = new List<string>();

        /// <summary>
        /// A null or empty list yields one error keyed "spaceNames"; duplicate or blank names are
        /// not rejected here.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (SpaceNames == null || SpaceNames.Count == 0)
            {
                yield return new ValidationResult("At least one space name should be passed.",
                    new[] { "spaceNames" });
            }
        }
    }
}
