/*
 * Enums for Salesforce Bulk API jobs. JobState lists job states, and OperationType's EnumMember
 * attributes give the wire names, so serializers that honor them write hardDelete for HardDelete.
 */
using System.Net.Http;
using Morph.DataDrivers.Xml.Parser;

namespace Morph.DataDrivers.Salesforce
{
	public enum JobState
	{
		Open,
		UploadComplete,
		InProgress,
		Aborted,
		JobComplete,
		Failed
	}

	public enum OperationType
	{
		[System.Runtime.Serialization.EnumMember( Value = "insert" )]
		Insert,
		[System.Runtime.Serialization.EnumMember( Value = "delete" )]
		Delete,
		[System.Runtime.Serialization.EnumMember( Value = "hardDelete" )]
		HardDelete,
		[System.Runtime.Serialization.EnumMember( Value = "update" )]
		Update,
		[System.Runtime.Serialization.EnumMember( Value = "upsert" )]
		Upsert
	}
}
