/*
 * A partition's internal name and display name; the constructor rejects null for either, but empty
 * strings pass and the setters stay public.
 */
using System;

namespace Morph.Server.Dto.V1.FileManager
{
    public class PartitionDto
    {
        public PartitionDto(string name, string displayName)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (displayName == null)
            {
                throw new ArgumentNullException(nameof(displayName));
            }

            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }
    }
}
