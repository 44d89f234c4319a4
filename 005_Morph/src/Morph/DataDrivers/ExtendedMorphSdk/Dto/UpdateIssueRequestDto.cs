/*
 * Request body for updating an issue. It carries text fields, type and state ids, nested
 * system-state and assignee objects, a due date, and lists of attachments and custom properties.
 * Every field starts as null, and no member sets EmitDefaultValue to false. A data-contract JSON
 * serializer therefore writes each unset property as an explicit null instead of leaving it out.
 * Callers fill in the properties they need and hand the object to a serializer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  [DataContract]
  public class UpdateIssueRequestDto
  {
        private string title;

        private string description;

        private string typeId;

        private string stateId;

        private IssueSystemStateDto systemState;

        private IssueSetAssigneeDto assignee;

        /// <summary>
        /// The due date is kept as a string, so it is sent exactly as the caller formatted it;
        /// nothing here parses or checks it.
        /// </summary>
        private string dueDateLocal;

        /// <summary>
        /// Unlike the board request, this list and the custom-property list are not pre-created.
        /// Assign a list before adding items.
        /// </summary>
        private List<IssueAttachmentDto> attachments;

        private List<IssueCustomPropertyDto> customProperties;

    public UpdateIssueRequestDto()
    {
    }

    [DataMember(Name = "title")]
    public string Title
    {
            get { return this.title; }

            set { this.title = value; }
        }

    [DataMember(Name = "description")]
    public string Description
    {
            get { return this.description; }

            set { this.description = value; }
        }

    [DataMember(Name = "typeId")]
    public string TypeId
    {
            get { return this.typeId; }

            set { this.typeId = value; }
        }

    [DataMember(Name = "stateId")]
    public string StateId
    {
            get { return this.stateId; }

            set { this.stateId = value; }
        }

    [DataMember(Name = "systemState")]
    public IssueSystemStateDto SystemState
    {
            get { return this.systemState; }

            set { this.systemState = value; }
        }

    [DataMember(Name = "assignee")]
    public IssueSetAssigneeDto Assignee
    {
            get { return this.assignee; }

            set { this.assignee = value; }
        }

    [DataMember(Name = "dueDateLocal")]
    public string DueDateLocal
    {
            get { return this.dueDateLocal; }

            set { this.dueDateLocal = value; }
        }

    [DataMember(Name = "attachments")]
    public List<IssueAttachmentDto> Attachments
    {
            get { return this.attachments; }

            set { this.attachments = value; }
        }

    [DataMember(Name = "customProperties")]
    public List<IssueCustomPropertyDto> CustomProperties
    {
            get { return this.customProperties; }

            set { this.customProperties = value; }
        }
    }
}
