/*
 * The main issue contract. It holds the Guid id and slug, title, description, nested type, state
 * and system state objects, the board id, attachments, custom properties, the assignee and
 * timestamps. Its nested members reuse the other issue DTOs, and the list and cursor responses
 * carry arrays of this type in Items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueDto {
		public IssueDto() {
		}
		[DataMember(Name = "id")]
		public Guid Id { get; set; }

		[DataMember(Name = "slug")]
		public string Slug { get; set; }
		[DataMember(Name = "title")]
		public string Title { get; set; }
		[DataMember(Name = "description")]
		public string Description { get; set; }
		[DataMember(Name = "type")]
		public IssueTypeDto Type { get; set; }
		[DataMember(Name = "state")]
		public IssueStateDto State { get; set; }
		[DataMember(Name = "systemState")]
		public IssueSystemStateDto SystemState { get; set; }
		[DataMember(Name = "boardId")]
		public Guid BoardId { get; set; }
		/// <summary>
		/// Both collections start as empty lists for instances created in code.
		/// </summary>
		[DataMember(Name = "attachments")]
		public List<IssueAttachmentDto> Attachments { get; set; } = new List<IssueAttachmentDto>();
		[DataMember(Name = "customProperties")]
		public List<IssueCustomPropertyDto> CustomProperties { get; set; } = new List<IssueCustomPropertyDto>();
		[DataMember(Name = "assignedTo")]
		public IssueAssigneeDto AssignedTo { get; set; }
		[DataMember(Name = "idempotencyKey")]
		public string IdempotencyKey { get; set; }
		/// <summary>
		/// Dates are kept as strings, so this type does no parsing or time zone handling.
		/// </summary>
		[DataMember(Name = "dueDateLocal")]
		public string DueDateLocal { get; set; }
		[DataMember(Name = "createdUTC")]
		public string CreatedUTC { get; set; }
		[DataMember(Name = "updatedUTC")]
		public string UpdatedUTC { get; set; }
	}
}
