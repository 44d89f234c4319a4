/*
 * Request body for updating a board. It holds a Guid id, a display name and a list of sections,
 * and the data-contract attributes write each one under its lower-camel JSON name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  public class UpdateBoardRequestDto
  {
        private Guid id;

        private string displayName;

        /// <summary>
        /// When the object is built with new, this starts as an empty list, so callers can add
        /// sections without a null check. The setter can still replace it with null.
        /// </summary>
        private List<BoardSectionDto> sections =
            new List<BoardSectionDto>();

    public UpdateBoardRequestDto()
    {
    }

    [DataMember(Name = "id")]
    public Guid Id
    {
            get { return this.id; }

            set { this.id = value; }
        }

    [DataMember(Name = "displayName")]
    public string DisplayName
    {
            get { return this.displayName; }

            set { this.displayName = value; }
        }

    [DataMember(Name = "sections")]
    public List<BoardSectionDto> Sections
    {
            get { return this.sections; }

            set { this.sections = value; }
        }
    }
}
