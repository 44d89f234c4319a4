/*
 * A filter for an email polling trigger with four optional, individually checkable criteria.
 * Validate looks only at the two string criteria. ReadState and AttachmentState are never checked
 * here.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller;

public sealed class EmailReceivedPollerFilterDto : PollerFilterBaseDto, IValidatableObject
{
	[JsonProperty("senderIs")]
	public FilterFieldDataDto<string>? SenderIs { get; set; }

	[JsonProperty("emailSubject")]
	public FilterFieldDataDto<string>? EmailSubject { get; set; }

	[JsonProperty("readState")]
	public FilterFieldDataDto<ReadStateDto>? ReadState { get; set; }

	[JsonProperty("attachmentState")]
	public FilterFieldDataDto<AttachmentStateDto>? AttachmentState { get; set; }

	public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
	{
		// The required checks apply only when IsChecked is true. An unchecked criterion with an
		// empty value passes.
		if (EmailSubject?.IsChecked == true && string.IsNullOrEmpty(EmailSubject?.Value))
		{
			yield return new ValidationResult("This field is required.", ["EmailSubject.value"]);
		}

		if (SenderIs?.IsChecked == true && string.IsNullOrEmpty(SenderIs?.Value))
		{
			yield return new ValidationResult("This field is required.", ["SenderIs.value"]);
		}

		// The length checks ignore IsChecked. A 101-character subject that is unchecked still
		// yields one error. A checked value can fail at most one of the two subject rules, since
		// an empty string cannot exceed 100 characters.
		if (EmailSubject?.Value?.Length > 100)
		{
			yield return new ValidationResult("The 'Subject contains' field is too long (max 100 chars).", ["EmailSubject.value"]);
		}

		if (SenderIs?.Value?.Length > 100)
		{
			yield return new ValidationResult("The 'Sender Is' field is too long (max 100 chars).", ["SenderIs.value"]);
		}
	}
}
