/*
 * Holds one named parameter value for an attachment, made up of a value type string and the raw
 * text.
 */
using System.Runtime.Serialization;
namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
	[DataContract]
	public class IssueAttachmentParameterValueDto {
		public IssueAttachmentParameterValueDto() {}
		
		/// <summary>
		/// These are the known values for ValueType. The property itself accepts any string.
		/// </summary>
		public static class ValueTypes {
			public const string RawText = "Raw.Text";
			public const string CellText = "Cell.Text";
			public const string Nothing = "Nothing";
		}
		[DataMember(Name = "name")]
		public string Name { get; set; }
		
		[DataMember(Name = "valueType")]
		public string ValueType { get; set; }
		[DataMember(Name = "valueRawText")]
		public string ValueRawText { get; set; }
	}
}
