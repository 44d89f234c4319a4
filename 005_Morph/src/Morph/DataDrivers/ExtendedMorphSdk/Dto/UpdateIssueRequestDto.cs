using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
  /// <summary>
  /// Request body for updating an issue; every member starts null and is sent as null unless set.
  /// </summary>
  [DataContract]
  public class UpdateIssueRequestDto
  {
        private string qdf;

        private string qdg;

        private string qdh;

        private string qdi;

        private IssueSystemStateDto qdj;

        private IssueSetAssigneeDto qdk;

        private string qdl;

        private List<IssueAttachmentDto> qdm;

        private List<IssueCustomPropertyDto> qdn;

    public UpdateIssueRequestDto()
    {
    }

    [DataMember(Name = "title")]
    public string Title
    {
            get { return this.qdf; }

            set { this.qdf = value; }
        }

    [DataMember(Name = "description")]
    public string Description
    {
            get { return this.qdg; }

            set { this.qdg = value; }
        }

    [DataMember(Name = "typeId")]
    public string TypeId
    {
            get { return this.qdh; }

            set { this.qdh = value; }
        }

    [DataMember(Name = "stateId")]
    public string StateId
    {
            get { return this.qdi; }

            set { this.qdi = value; }
        }

    [DataMember(Name = "systemState")]
    public IssueSystemStateDto SystemState
    {
            get { return this.qdj; }

            set { this.qdj = value; }
        }

    [DataMember(Name = "assignee")]
    public IssueSetAssigneeDto Assignee
    {
            get { return this.qdk; }

            set { this.qdk = value; }
        }

    /// <summary>
    /// Kept as a string, so the date format is whatever the caller supplies; nothing here parses or
    /// checks it.
    /// </summary>
    [DataMember(Name = "dueDateLocal")]
    public string DueDateLocal
    {
            get { return this.qdl; }

            set { this.qdl = value; }
        }

    /// <summary>
    /// Null by default, unlike board sections, so callers must create the list before adding items.
    /// </summary>
    [DataMember(Name = "attachments")]
    public List<IssueAttachmentDto> Attachments
    {
            get { return this.qdm; }

            set { this.qdm = value; }
        }

    [DataMember(Name = "customProperties")]
    public List<IssueCustomPropertyDto> CustomProperties
    {
            get { return this.qdn; }

            set { this.qdn = value; }
        }
    }
}
