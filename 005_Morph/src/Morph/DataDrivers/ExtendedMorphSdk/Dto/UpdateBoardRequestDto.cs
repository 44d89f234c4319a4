using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Request body for updating a board; the wire names come from the DataMember attributes, not the
  /// property names.
  /// </summary>
  [DataContract]
  public class UpdateBoardRequestDto
  {
        private Guid qdc;

        private string qdd;

        /// <summary>
        /// Starts as an empty list, so a new request serializes an empty sections array rather than
        /// null.
        /// </summary>
        private List<BoardSectionDto> qde =
            new List<BoardSectionDto>();

    public UpdateBoardRequestDto()
    {
    }

    [DataMember(Name = "id")]
    public Guid Id
    {
            get { return this.qdc; }

            set { this.qdc = value; }
        }

    [DataMember(Name = "displayName")]
    public string DisplayName
    {
            get { return this.qdd; }

            set { this.qdd = value; }
        }

    [DataMember(Name = "sections")]
    public List<BoardSectionDto> Sections
    {
            get { return this.qde; }

            set { this.qde = value; }
        }
    }
}
