/*
 * An upload with its target, its slots (an empty list at first) and a state that begins at Draft.
 */
namespace Morph.Server.BusinessLogic.Services.Uploads;

using System.Collections.Generic;

public class Upload
{
	public enum UploadState
	{
		Draft,
		Open,
		Finalized,
		Checked,
		Deleted
	}

	public string Id { get; set; } = null;

	public UploadTarget Target { get; set; } = null;

	public UploadState State { get; set; } = UploadState.Draft;

	public List<UploadSlot> Slots { get; set; } = new List<UploadSlot>();
}
