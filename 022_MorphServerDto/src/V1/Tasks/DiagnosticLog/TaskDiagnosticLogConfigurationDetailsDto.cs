/*
 * Models the diagnostic log setting as a small family of detail objects. An abstract base has a
 * type string, and two nested sealed variants extend it: one carries no data and one carries a
 * file path. Each variant reports its own constant name through Type. The wrapper DTO writes that
 * name next to the details rather than inside them.
 */
using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.DiagnosticLog;

public abstract class TaskDiagnosticLogConfigurationDetailsDto
{
	/// <summary>
	/// The details object is ignored for serialization so it does not emit its own type.
	/// TaskDiagnosticLogConfigurationDto writes it once as the sibling "type" property.
	/// </summary>
	[JsonIgnore]
	public abstract string Type { get; }
	
	/// <summary>
	/// The protected constructor means only derived types can create instances, such as the nested
	/// variants below.
	/// </summary>
	protected TaskDiagnosticLogConfigurationDetailsDto()
	{
	}
	
	public sealed class Disabled : TaskDiagnosticLogConfigurationDetailsDto
	{
		/// <summary>
		/// Also used by TaskDiagnosticLogConfigurationUpdateDto as its default Type.
		/// </summary>
		public const string SubTypeName = "Disabled";
		
		public override string Type => SubTypeName;
	}
	
	public sealed class FlushInfoFile : TaskDiagnosticLogConfigurationDetailsDto
	{
		public const string SubTypeName = "FlushInfoFile";
		
		/// <summary>
		/// This property is getter-only and is set only through the constructor. The path is not
		/// checked, so it may be null or empty.
		/// </summary>
		[JsonProperty("fullFilePath")]
		public string FullFilePath { get; }
		
		public override string Type => SubTypeName;

		public FlushInfoFile(string fullFilePath)
		{
			FullFilePath = fullFilePath;
		}
	}
}
