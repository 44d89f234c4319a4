using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Request body for creating an issue. Attachments and CustomProperties start as empty lists,
    /// so they serialize as empty arrays when nothing is added. BoardId is a Guid, so if it is left
    /// unset it is sent as Guid.Empty rather than omitted. TypeId and StateId stay strings and are
    /// passed as the board lookup returns them. DueDateLocal is a preformatted string, so the
    /// caller must supply the "DD.MM.YYYY hh:mm:ss" form; for example "05.03.2024 14:30:00".
    /// Nothing here checks that format or that Title is set.
    /// </summary>
    [DataContract]
    public class CreateIssueRequestDto
    {
        ///<summary>
        /// Issue title/summary. (Required)
        ///</summary>
        [DataMember(Name = "title")]
        public string Title { get; set; }

        ///<summary>
        /// Extended description. Note: it is <i>plain text</i> ; no rich text ; no markdown ; no HTML.
        ///</summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        ///<summary>
        /// Board id ; taken from response of serial invocation of GetBoardByCode method
        ///</summary>
        [DataMember(Name = "boardId")]
        public Guid BoardId { get; set; }

        ///<summary>
        /// Issue type id ; taken from response of serial invocation of GetBoardByCode method
        ///</summary>
        [DataMember(Name = "typeId")]
        public string TypeId { get; set; }

        ///<summary>
        /// Issue state id ; taken from response of serial invocation of GetBoardByCode method
        ///</summary>
        [DataMember(Name = "stateId")]
        public string StateId { get; set; }

        ///<summary>
        /// Proposed date of moving the request to the Archive section (see the <b> autoArchiveDate </b> 
        /// note in the "About Designer" documentation section). Pass empty string. 
        ///</summary>
        [DataMember(Name = "autoArchiveDate")]
        public string AutoArchiveDate { get; set; }

        ///<summary>
        /// Assignee ; either one (at once) of "userId", "userName" or "systemEmail". See the <b> assignee </b> note
        /// in the "About Designer" documentation section.
        ///</summary>
        [DataMember(Name = "assignee")]
        public IssueSetAssigneeDto Assignee { get; set; }

        ///<summary>
        /// A predefined user-side workflow property of a timestamp type. See the <b> dueDateLocal </b> note
        /// in the "About Designer" documentation section. <br>Format: "DD.MM.YYYY hh:mm:ss"</br>
        ///</summary>
        [DataMember(Name = "dueDateLocal")]
        public string DueDateLocal { get; set; }

        ///<summary>
        /// Idempotency key. See the <b> idempotencyKey </b> note
        /// in the "About Designer" documentation section.
        ///</summary>
        [DataMember(Name = "idempotencyKey")]
        public string IdempotencyKey { get; set; }

        ///<summary>
        /// Collection of attachment's UUIDs. See the <b> attachments </b> note
        /// in the "About Designer" documentation section. Use Attachments API to obtain the type id.
        ///</summary>
        [DataMember(Name = "attachments")]
        public List<IssueAttachmentDto> Attachments { get; set; } = new();

        ///<summary>
        /// Collection of custom property's UUIDs. See the <b> customProperties </b> note
        /// in the "About Designer" documentation section. Use CustomProperty API to obtain the type id.
        ///</summary>
        [DataMember(Name = "customProperties")]
        public List<IssueCustomPropertyDto> CustomProperties { get; set; } = new();
    }
}
