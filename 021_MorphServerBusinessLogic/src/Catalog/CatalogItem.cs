/*
 * Defines the data shapes the catalog passes around: the result kinds a catalog entity can yield,
 * display settings for metric and state results, evaluated entities that tell a client what to
 * open, and command entities with their parameter mappings and options. Most types only hold
 * properties. The logic sits in AsQuery, which hands stored query text to CatalogMapping, in
 * TargetItemId, which resolves a command's target from its TargetType, and in the Clone methods,
 * which copy a command and its options so the copy can be changed apart from the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Queries;
using Morph.Server.FSLogic;

namespace Morph.Server.BusinessLogic.Catalog
{
	// ========================================================================================================
	public abstract class CatalogEntityResult
	{ }

	// result which was computed with a given query
	public abstract class CatalogComputedResult : CatalogEntityResult{}
	public class CatalogDatabaseQueryResult : CatalogEntityResult
	{
		public string RawQuery { get; set; }

		/// <summary>
		/// Nothing is cached, so every call parses RawQuery again through CatalogMapping.
		/// </summary>
		public Query AsQuery() {
			return CatalogMapping.ParseAndUpconvertQuery(this.RawQuery);
		}
	}

	public class CatalogComputedDatasetResult : CatalogEntityResult
	{ }

	public class CatalogTransformerResult : CatalogEntityResult { }
	public class CatalogWorkflowResult : CatalogEntityResult { }
	public class CatalogExporterResult : CatalogEntityResult { }

	/// <summary>
	/// Derives from CatalogComputedResult, unlike the dataset and database results above, which
	/// derive from CatalogEntityResult directly.
	/// </summary>
	public class CatalogComputedServerFileResult : CatalogComputedResult
	{ }

	// result which was built statically, ignoring the query
	public class CatalogStaticDatasetResult : CatalogEntityResult
	{
		public string ServerFilePath { get; set; }
	}

	public class CatalogStaticServerFileResult : CatalogEntityResult
	{
		public enum Source{
			Server,
			Connector
		}
		public string ServerFilePath { get; set; }
		public Source FileSource { get; set; }
		public string ConnectorName {get;set;}
	}

	public class CatalogFolderResult : CatalogEntityResult
	{
		public enum Source{
			Server,
			Connector
		}

		public string FolderPath {get;set;}
		public Source FolderSource {get;set;}
		public string ConnectorName {get;set;}
	}
	// ========================================================================================================

	public class CatalogMetricZone
	{
		public static class Known
		{
			public const string Good = "Good";
			public const string Bad = "Bad";
			public const string Neutral = "Neutral";
		}

		public string Type { get; set; }
	}

	public abstract class CatalogMetricThreshold
	{
		public class SharedMemory : CatalogMetricThreshold
		{
			public string ValuePath { get; set; }
		}

		public class Fixed : CatalogMetricThreshold
		{
			public decimal Value { get; set; }
		}
	}

	public class CatalogMetricFormat
	{
	//	When set to "true", the provided value of the metric will be presented as is
		public bool NoFormatting { get; set; } = true;

	//	Considered only when NoFormatting=false.
		public int DecimalPlaces { get; set; } = 2;

		/// <summary>
		/// Defaults to true, so a new format leaves values unscaled; the scaling prefixes below are
		/// preset to K, M and B.
		/// </summary>
		public bool NoScaling { get; set; } = true;

		public string ThousandsScalingPrefix { get; set; } = "K";
		public string MillionsScalingPrefix { get; set; } = "M";
		public string BillionsScalingPrefix { get; set; } = "B";

		public Morph.CSContracts.DecimalSeparator DecimalSeparator { get; set; }
		public Morph.CSContracts.ThousandSeparator ThousandSeparator { get; set; }
		public Morph.CSContracts.NegativeNumberFormat NegativeNumberFormat { get; set; }

	// 	Only considered when NoFormatting=false
		public string NumberCustomPrefix { get; set; }
		public string NumberCustomPostfix { get; set; }
	}

	public class CatalogStateRule
	{
		public CatalogStatePredicateType Predicate { get; set; }
		public string Value { get; set; }
		public string MeaningKey {get;set;}
	}
		
	public class CatalogStateMeaning
	{
		public string Key { get; set; }
		public string DisplayName { get; set; }
		public string Color { get; set; }
	}
	public class CatalogStateResult : CatalogEntityResult
	{
		public string ValuePath { get; set; }
		/// <summary>
		/// Starts as an empty array rather than null, so a result built without rules can be
		/// enumerated at once; Zones and Thresholds on metric results follow the same rule.
		/// </summary>
		public CatalogStateRule[] Rules { get; set; } = System.Array.Empty<CatalogStateRule>();
	}

	public class CatalogMetricResult : CatalogEntityResult
	{
		public string ValuePath { get; set; }
		public CatalogMetricZone[] Zones { get; set; } = System.Array.Empty<CatalogMetricZone>();
		public CatalogMetricThreshold[] Thresholds { get; set; } = System.Array.Empty<CatalogMetricThreshold>();
		/// <summary>
		/// Each metric result gets its own default format, so Format is non-null unless a caller
		/// sets it to null.
		/// </summary>
		public CatalogMetricFormat Format { get; set; } = new CatalogMetricFormat();
	}

	public class CatalogStaticUriResult : CatalogEntityResult
	{
		public string URL { get; set; }
	}

	public class TableauFilter {
		public enum FilterTypeHint {
			TextOrNumber,
			Date,
			Boolean
		}
		public string Name {get;set;}
		public string Value {get;set;}
		public bool MultipleValues {get;set;}
		public string Separator {get;set;}
		public FilterTypeHint TypeHint {get;set;}
	}

	public class CatalogComputedUriResult : CatalogComputedResult
	{
	}

	public class CatalogEvaluateAssetParameter {
		public string Name { get; set; }
		public string[] Values { get; set; }
	}

	public abstract class CatalogEvaluatedEntity{//		ignore the CatalogResult abstraction for this
		public System.Guid Id { get; set; }
		public string AssetFullPath { get; set; }
		public class GoToUrl : CatalogEvaluatedEntity
		{
			public string Url { get; set; }
		}

		public class TableauGoToUrl : GoToUrl
		{
			/// <summary>
			/// Each filter is a plain pair of strings, not a TableauFilter.
			/// </summary>
			public (string,string)[] Filters { get; set; }
		}

		public class OpenRemoteFile : CatalogEvaluatedEntity
		{
			public string Path { get; set; }
			public string Connector { get; set; }
			public string PartitionName { get; set; }
		}

		public class OpenRemoteFolder : CatalogEvaluatedEntity
		{
			public string Path { get; set; }
			public string Connector { get; set; }
			public string PartitionName { get; set; }
		}

		public class OpenServerFile : CatalogEvaluatedEntity
		{
			public string Path { get; set; }
		}

		public class OpenServerFolder : CatalogEvaluatedEntity
		{
			public string Path { get; set; }
		}
	}

	#region ParameterMapping helper classes

	public class CatalogItemCommandParameterMapping { 
		/// <summary>
		/// Public fields rather than properties, unlike the other types here.
		/// </summary>
		public string Value;
		public CatalogItemCommandParameterSource Source;
	}
	#endregion

	public class CatalogItemCommandEntity {
		public Guid Id { get; set; }
		public string Name { get; set; }
		public Guid ParentItemId { get; set; }
		public Guid? ParentDirId { get; set; }
		public CatalogItemCommandEntityType EntityType { get; set; }
		public string Target { get; set; }
		/// <summary>
		/// Worked out on each read from TargetType. Item parses Target as a Guid and gives null
		/// when Target is not one. Module returns ParentItemId. Any other type gives null. For
		/// example, TargetType Item with Target "abc" yields null, while TargetType Module yields
		/// ParentItemId whatever Target holds.
		/// </summary>
		public Guid? TargetItemId{
			get {
				switch (this.TargetType){
					case CatalogItemCommandTargetType.Item:
						return Guid.TryParse(Target,out Guid p) ? p : null;	
					case CatalogItemCommandTargetType.Module:
						return this.ParentItemId;
					default:
						return null;
				}
			}
		}

		public CatalogItemCommandTargetType TargetType { get; set; }
		public CatalogItemCommandActionType Action { get; set; }
		public CatalogItemCommandType ItemCommandType { get; set; }

		public string Label { get; set; }
		public Dictionary<string, CatalogItemCommandParameterMapping> ParameterMapping { get; set; }
		public CatalogItemCommandOptionsBase Options{get;set;}
		public DateTime? CreatedUTC { get; set; }
		public DateTime? UpdatedUTC { get; set; }
		public string SearchLookup { get; set; }

		/// <summary>
		/// ParameterMapping gets a new dictionary, but its CatalogItemCommandParameterMapping
		/// values are shared with the original, so changing a mapping's fields changes both copies.
		/// ParameterMapping and Options must be non-null, since ToDictionary and Clone are called
		/// on them without a check.
		/// </summary>
		public CatalogItemCommandEntity Clone() {
			return new CatalogItemCommandEntity { 
				Id = this.Id,
				ParentDirId = this.ParentDirId,
				EntityType = this.EntityType,
				Name = this.Name,
				ParentItemId = this.ParentItemId,
				Target = this.Target,
				TargetType = this.TargetType,
				Action = this.Action,
				ItemCommandType = this.ItemCommandType,
				Label = this.Label,
				ParameterMapping = this.ParameterMapping.ToDictionary(pair=> pair.Key, pair=> pair.Value),
				Options = this.Options.Clone(),
				CreatedUTC = this.CreatedUTC,
				UpdatedUTC = this.UpdatedUTC,
				SearchLookup = this.SearchLookup
			};
		}
		/// <summary>
		/// Identity rests on Id alone, so two commands with different names but one Id count as the
		/// same, and a null argument gives false.
		/// </summary>
		public bool IsSame(CatalogItemCommandEntity other)
		{
			return other is not null && this.Id.Equals(other.Id);
		}
	}

	public abstract class CatalogItemCommandOptionsBase{
		public bool AlwaysPromptForParameters { get; set; }
		public bool ReloadOnCompletion { get; set; }
		/// <summary>
		/// The base class copies nothing itself, so each subclass must copy both flags as well as
		/// its own fields.
		/// </summary>
		public abstract CatalogItemCommandOptionsBase Clone();
	}
	public class CatalogItemColumnCommandOptions : CatalogItemCommandOptionsBase{
		public string ColumnValueSeparator { get; set; }
		public override CatalogItemCommandOptionsBase Clone() {
			// Copies ColumnValueSeparator along with both base flags.
			return new CatalogItemColumnCommandOptions { 
				ColumnValueSeparator = this.ColumnValueSeparator,
				ReloadOnCompletion = this.ReloadOnCompletion,
				AlwaysPromptForParameters = this.AlwaysPromptForParameters 
			};
		}
	}
	public class CatalogItemRowCommandOptions : CatalogItemCommandOptionsBase{
		public override CatalogItemCommandOptionsBase Clone() {
			return new CatalogItemRowCommandOptions { 
				ReloadOnCompletion = this.ReloadOnCompletion,
				AlwaysPromptForParameters = this.AlwaysPromptForParameters 
			};
		}
	}
	public class CatalogItemGeneralCommandOptions : CatalogItemCommandOptionsBase{
		public override CatalogItemCommandOptionsBase Clone() {
			return new CatalogItemGeneralCommandOptions { 
				ReloadOnCompletion = this.ReloadOnCompletion,
				AlwaysPromptForParameters = this.AlwaysPromptForParameters 
			};
		}
	}
}
