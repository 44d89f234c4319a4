/*
 * Defines request and response shapes for catalog states, their item values and their meaning
 * labels, with data-annotation attributes limiting the name, description and key.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.Catalog
{
    public class StatesDto
    {
        /// <summary>
        /// Id and ParentId are nullable, so a state can be sent without either.
        /// </summary>
        public Guid? Id { get; set; }
        public Guid? ParentId { get; set; }
        
        [Required]
        [MaxLength(50, ErrorMessage = "Name is too long.")]
        public string DisplayName { get; set; }
            
        [MaxLength(100, ErrorMessage = "Description is too long.")]
        public string Description { get; set; }

        /// <summary>
        /// KeyName is optional here but required in UpdateStatesDto, and both shapes run the same
        /// SharedMemoryKey validator.
        /// </summary>
        [Validators.SharedMemoryKey]
        public string KeyName { get; set; }

        /// <summary>
        /// Optional list of state rules
        /// </summary>
        public CatalogStateRuleDto[] Rules { get; set; } = Array.Empty<CatalogStateRuleDto>();
    }
    
    /// <summary>
    /// Unlike StatesDto, this shape has no Id or ParentId fields.
    /// </summary>
    public class UpdateStatesDto
    {
        [Required]
        [MaxLength(50, ErrorMessage = "Name is too long.")]
        public string DisplayName { get; set; }
        
        [Required]
        [Validators.SharedMemoryKey]
        public string KeyName { get; set; }

        [MaxLength(100, ErrorMessage = "Description is too long.")]
        public string Description { get; set; }

        /// <summary>
        /// Optional list of state rules
        /// </summary>
        public CatalogStateRuleDto[] Rules { get; set; } = Array.Empty<CatalogStateRuleDto>();
    }
    
    public class SetStateValueDto
    {
        public Guid ItemId { get; set; }
        public string? Value { get; set; }
    }

    public class StateMeaningDto
    {
        public string Key { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Color is a free string with no format validation.
        /// </summary>
        public string Color { get; set; }   
    }

    public class StateMeaningsListDto
    {
        /// <summary>
        /// Starts as an empty array, so an omitted list stays empty rather than null.
        /// </summary>
        public StateMeaningDto[] Meanings { get; set; } = Array.Empty<StateMeaningDto>();
    }
}
