using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// A metric to create: as StatesDto, with the value its shared memory key starts with in place of the rules.
    /// </summary>
    public class MetricsDto
    {
        public Guid? Id { get; set; }
        public Guid? ParentId { get; set; }

        [Required]
        [MaxLength(50, ErrorMessage = "Name is too long.")]
        public string DisplayName { get; set; }

        [MaxLength(100, ErrorMessage = "Description is too long.")]
        public string Description { get; set; }

        [Validators.SharedMemoryKey]
        public string KeyName { get; set; }

        /// <summary>
        /// Null leaves the shared memory key as it is.
        /// </summary>
        public decimal? InitialValue { get; set; }
    }

    /// <summary>
    /// A metric's new name, key and description; as UpdateStatesDto, name and key are required.
    /// </summary>
    public class UpdateMetricsDto
    {
        [Required]
        [MaxLength(50, ErrorMessage = "Name is too long.")]
        public string DisplayName { get; set; }

        [Required]
        [Validators.SharedMemoryKey]
        public string KeyName { get; set; }

        [MaxLength(100, ErrorMessage = "Description is too long.")]
        public string Description { get; set; }
    }

    /// <summary>
    /// One page of the shared memory keys a metric can read, and whether more follow.
    /// </summary>
    public class MetricsKeylistDto
    {
        public List<SharedMemoryRecordDto> Items { get; set; } = new();
        public bool HasMore { get; set; }
    }

    /// <summary>
    /// A shared memory key with its value as text and the kind of that value (one of ValueTypes).
    /// </summary>
    public class SharedMemoryRecordDto
    {
        public string Key { get; set; }
        public string DisplayValue { get; set; }
        public string ValueType { get; set; }

        public static class ValueTypes
        {
            public const string Unknown = nameof(Unknown);
            public const string Nothing = nameof(Nothing);
            public const string Boolean = nameof(Boolean);
            public const string Error = nameof(Error);
            public const string Number = nameof(Number);
            public const string Text = nameof(Text);
        }
    }
}
