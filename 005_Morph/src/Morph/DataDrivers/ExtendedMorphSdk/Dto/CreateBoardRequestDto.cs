using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Request body for creating a board. Sections starts as an empty list, so it serializes as an
    /// empty array instead of null unless it is set to null.
    /// </summary>
    [DataContract]
    public class CreateBoardRequestDto
    {
        ///<summary>
        /// Board display name
        ///</summary>
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        ///<summary>
        /// Board code (unique)
        ///</summary>
        [DataMember(Name = "boardCode")]
        public string BoardCode { get; set; }

        ///<summary>
        /// Sections in the board
        ///</summary>
        [DataMember(Name = "sections")]
        public List<BoardSectionDto> Sections { get; set; } = new();
    }
}
